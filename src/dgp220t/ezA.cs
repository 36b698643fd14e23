/*
 * Serializes a count command: a "count" element holding p.GetName(), a "query" element written by
 * R from cof, then whatever U(writer) appends, returned as the writer's byte array.
 */
namespace dgp220t {
	using EvdeFen.Sql;
	internal sealed class ezA : CommandBuilder {
		// Constructors

		public ezA (IDataConnection connection, EngineSettings statement) : base(connection, statement, new TextBuffer()) {
		}

		// Methods

        protected internal override byte[] Di() {
			BsonWriter writer = new BsonWriter(null);
			writer.R();
			writer.BeginElement("count", 2);
			writer.WriteValue((object)p.GetName());
			writer.EndElement();
			writer.BeginElement("query", 3);
			R (writer, cof);
			writer.EndElement();
			U(writer);
			writer.d();
			byte[] result = writer.ToArray();
			return result;
		}
	}
}
