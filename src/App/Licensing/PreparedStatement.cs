using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace App.Licensing
{
	/// <summary>
	/// The parameters a parsed statement uses, in the order they appear in its text.
	/// </summary>
	internal sealed class PreparedStatement : IParameterMetaProvider<SpParameterInfo>
	{
		private readonly List<SpParameterInfo> parameters = new List<SpParameterInfo>();

		public PreparedStatement(SqlParser parser) {
			List<QueryParameter> found = new List<QueryParameter>();
			SqlUtilities.CollectParameters(parser.GetStatement(), found);
			// Positions are 1-based: the third parameter found gets position 3. GetParameterMeta
			// indexes from 0.
			foreach (QueryParameter qp in found)
				parameters.Add(new SpParameterInfo(parameters.Count + 1, null, null, null, ((DataType)qp.GetDataType()).ToString(), qp.GetName(), 0, qp.GetDataType(), 0, 0, 0, true, false, null, null, null));
		}

		public IParameterMetaProvider<SpParameterInfo> GetParameterMetadata() {
			return this;
		}

		public int GetCount() {
			return parameters.Count;
		}

		public SpParameterInfo GetParameterMeta(int index) {
			return parameters[index];
		}
	}
}
