/*
 * Turns a raw JSON query held by a Uxo into server commands. Di parses json.R() into a filter; for
 * server 5.3 and later it writes a find command with that filter and an optional projection parsed
 * from json.T(), otherwise a $query wrapper plus V when O.cpv is set. DN parses json.T() alone
 * into projection bytes. Input that is not a Uxo, or text that fails to parse, yields coh, and the
 * parse error is logged when log is set.
 */
namespace dgp220t {
	using System;
	using EvdeFen.Sql;
	internal sealed class ezL : CommandBuilder {
		// Fields

		private UxV input;
		private readonly ServerConnection log;

		// Constructors

		public ezL (IDataConnection connection, EngineSettings statement, ServerConnection logger, UxV query) : base(connection, statement, new TextBuffer()) {
			log = logger;
			input = query;
		}

		// Methods

        protected internal override byte[] Di() {
			if ((input is Uxo) == false) {
				return coh;
			}
			Uxo json = (Uxo)input;
			BsonNode filter = null;
			try {
				filter = BsonNode.U (json.R());
			} catch (Exception ex) {
				if (null != log) {
					String message = ErrorFormatter.n("Unable to parse the json input, {0}, {1}.",json.R(), StringUtil.dY(ex));
					log.ih(message, 0);
				}
			}
			// A parse failure leaves filter null (logged above when log exists), so the command
			// falls back to coh.
			if (null == filter) {
				return coh;
			}
			BsonWriter writer = new BsonWriter(null);
			writer.R();
			// Version 5.3, 5.10 and 6.0 take the find form; 5.2 and 4.8 take the $query form.
			if (O.ServerVersion.Major > 5 || (O.ServerVersion.Major == 5 && O.ServerVersion.Minor >= 3)) {
				writer.BeginElement("find", 2);
				writer.WriteValue((object)((UxV)json).W().lb(0));
				writer.EndElement();
				writer.BeginElement("filter", 3);
				BsonNodeWriter converter = new BsonNodeWriter(writer);
				converter.Write(filter);
				writer.EndElement();
				// The projection goes in the command (DN, which logs text that fails to parse,
				// serves the $query form).
				BsonNode fields = null;
				try {
					fields = BsonNode.U (json.T());
				} catch (Exception) {
				}
				// A projection that fails to parse or has no children is left out of the find
				// command.
				if (null != fields && fields.ChildCount() > 0) {
					writer.BeginElement("projection", 3);
					new BsonNodeWriter(writer).Write(fields);
					writer.EndElement();
				}
				U(writer);
			} else {
				writer.BeginElement("$query", 3);
				BsonNodeWriter converter = new BsonNodeWriter(writer);
				converter.Write(filter);
				writer.EndElement();
				if (false == StringUtil.pv (O.cpv)) {
					V (writer, O.cpv);
				}
			}
			writer.d();
			return writer.ToArray();
		}

        protected internal override byte[] DN() {
			if ((input is Uxo) == false) {
				return coh;
			}
			Uxo json = (Uxo)input;
			BsonNode projection = null;
			try {
				projection = BsonNode.U (json.T());
			} catch (Exception ex) {
				if (null != log) {
					String message = ErrorFormatter.n("Unable to parse the json input, {0}, {1}.",json.R(), StringUtil.dY(ex));
					log.ih(message, 0);
				}
			}
			if (null == projection) {
				return coh;
			}
			// Unlike Di, the projection is written by its own BsonNodeWriter and returned on its
			// own, not inside a command document.
			BsonNodeWriter converter = new BsonNodeWriter();
			converter.Write(projection);
			return (byte[])converter.ToBytes();
		}
	}
}
