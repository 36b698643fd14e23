namespace MongoDriver
{
	/// <summary>
	/// How a file is written: Create makes it new.
	/// </summary>
	internal enum WriteMode
	{
		Create
	}
}
