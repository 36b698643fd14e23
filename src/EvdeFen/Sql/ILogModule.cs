namespace EvdeFen.Sql{
	/// <summary>
	/// A module that log messages are written for.
	/// </summary>
	public interface ILogModule{
	}
}
