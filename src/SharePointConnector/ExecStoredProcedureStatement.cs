/*
 * Specializes stored-procedure handling for statements where G.GetExec() is not null: the
 * procedure table comes from that exec, and parameter metadata is loaded without building bound
 * lists. When G.GetExec() is null, both overrides fall back to the base behavior.
 */
namespace SharePointConnector
{
	using System;

	using EvdeFen.Sql;

	internal sealed class ExecStoredProcedureStatement : StoredProcedureStatement
	{
	  protected internal override SqlTable GetProcedureTable()
	  {
		if (G.GetExec() == null)
		{
		  return base.GetProcedureTable();
		}
		else
		{
		  return G.GetExec().GetTable();
		}
	  }

	  protected internal override void ValidateParameters()
	  {
		// Skips the base name matching and passthrough check and calls y directly.
		y(G, k, jeu.dV());
	  }

	  protected internal override void LoadParameterMetadata()
	  {
		if (G.GetExec() == null)
		{
		  // The base only loads when AllParameters is null, so clearing it forces a fresh load.
		  AllParameters = null;
		  base.LoadParameterMetadata();
		  return;
		}
		this.ValidateProcedureExists();
		if (AllParameters == null)
		{
		  SqlTable table = GetProcedureTable();
		  try
		  {
			string catalog = table.GetCatalog();
			string schema = table.GetSchema();
			string procedure = table.GetName();
			AllParameters = new StoredProcedureInfo(this.q().GetProcedureParameterMetadata(catalog, schema, procedure));
			InputParameters = new StoredProcedureInfo();
			foreach (SpParameterInfo spp in AllParameters.D())
			{
			  // Same type test (1, 4 or 2) as the base uses for input parameters.
			  if (spp.GetParamType() == 1 || spp.GetParamType() == 4 || spp.GetParamType() == 2)
			  {
				InputParameters.h(spp);
			  }
			}
		  }
		  catch (Exception e)
		  {
			throw new ParseException("StoredProcedureStatement", ExceptionHelper.L(e), e);
		  }
		}
	  }
	}

}
