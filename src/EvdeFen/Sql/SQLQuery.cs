using System;
using System.Collections;
using System.Collections.Generic;

namespace EvdeFen.Sql{
	/// <summary>
	/// A parsed query as handed to a data access: the parser, the command type (1 text, 4 stored
	/// procedure), an id of the query and of the batch it belongs to, and settings by name.
	/// </summary>
	public class SQLQuery{
		private SqlParser _query;
		private readonly int _commandType;
		private readonly string _queryId;
		private readonly string _batchId;
		private IDictionary<string, object> _settings;

		public SQLQuery(SqlParser query, int commandType) : this(query, commandType, null, null){
		}

		public SQLQuery(SqlParser query, int commandType, string queryId, string batchId){
			_query = query;
			_commandType = commandType;
			_queryId = queryId;
			_batchId = batchId;
		}

		public SqlParser GetQuery(){ return _query; }
		public void SetQuery(SqlParser query){ _query = query; }
		public int GetCommandType(){ return _commandType; }
		public string GetQueryId(){ return _queryId; }
		public string GetBatchId(){ return _batchId; }

		public IDictionary<string, object> GetSettings(){
			return _settings;
		}

		public void SetSettings(IDictionary<string, object> settings){
			_settings = settings;
		}

		public override string ToString(){
			return _query == null ? "" : _query.GetOriginal();
		}
	}
}
