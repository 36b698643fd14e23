/*
 * Declares an empty internal class with only a parameterless constructor.
 */
namespace SharePointConnector
{
	using EvdeFen.Sql;

	internal class ProcedureStatementMarker
	{
	  public ProcedureStatementMarker()
	  {
	  }
	}

}
