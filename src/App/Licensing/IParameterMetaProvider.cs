namespace App.Licensing
{
	/// <summary>
	/// The parameters a prepared statement expects, in order.
	/// </summary>
	internal interface IParameterMetaProvider<T>
	{
		int GetCount();
		T GetParameterMeta(int index);
	}
}
