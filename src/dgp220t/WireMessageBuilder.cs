using System;
using System.IO;
using System.Text;

namespace dgp220t
{
	/// <summary>
	/// Builds wire messages: OP_QUERY (2004) and OP_GET_MORE (2005) for servers before 5.3, OP_MSG
	/// (2013) from 5.3 on.
	/// </summary>
	internal static class WireMessageBuilder
	{
		public static readonly string cpr = "$cmd";

		public static MessageHeader d(byte[] buffer, int offset)
		{
			return new MessageHeader(buffer, offset);
		}

		/// <summary>
		/// OP_QUERY on db.collection with a query document and, when given, a field selector.
		/// </summary>
		public static byte[] P(int requestId, string db, string collection, byte[] query, byte[] fields, int skip, int limit, bool secondaryOk)
		{
			return l(requestId, db, collection, query, fields, skip, limit, secondaryOk, false);
		}

		public static byte[] l(int requestId, string db, string collection, byte[] query, byte[] fields, int skip, int limit, bool secondaryOk, bool shell)
		{
			MemoryStream body = new MemoryStream();
			Int32(body, secondaryOk ? 4 : 0);
			CString(body, db + "." + collection);
			Int32(body, skip);
			Int32(body, limit);
			body.Write(query, 0, query.Length);
			if (fields != null && fields.Length > 5)
			{
				body.Write(fields, 0, fields.Length);
			}
			return Message(requestId, 2004, body);
		}

		/// <summary>
		/// OP_QUERY of a request; a body collected in the request's writer (h) goes before U.
		/// </summary>
		public static byte[] T(int requestId, QueryRequest request)
		{
			return l(requestId, request.o, request.x, Body(request), request.Q, request.l, request.j, request.R, request.s);
		}

		private static byte[] Body(QueryRequest request)
		{
			return request.h != null ? request.h.ToArray() : request.U;
		}

		/// <summary>
		/// OP_GET_MORE for a cursor of db.collection.
		/// </summary>
		public static byte[] Q(int requestId, string db, string collection, int batchSize, long cursorId)
		{
			MemoryStream body = new MemoryStream();
			Int32(body, 0);
			CString(body, db + "." + collection);
			Int32(body, batchSize);
			body.Write(BitConverter.GetBytes(cursorId), 0, 8);
			return Message(requestId, 2005, body);
		}

		/// <summary>
		/// The getMore command sent as OP_QUERY on db.$cmd.
		/// </summary>
		public static byte[] P(int requestId, string db, string collection, long cursorId, bool secondaryOk, int batchSize)
		{
			return P(requestId, db, cpr, GetMore(null, collection, cursorId, batchSize), null, 0, -1, secondaryOk);
		}

		/// <summary>
		/// The getMore command sent as OP_MSG.
		/// </summary>
		public static byte[] f(int requestId, string db, string collection, long cursorId, bool secondaryOk, int batchSize)
		{
			return R(requestId, GetMore(db, collection, cursorId, batchSize));
		}

		private static byte[] GetMore(string db, string collection, long cursorId, int batchSize)
		{
			BsonWriter writer = new BsonWriter(null);
			writer.R();
			writer.BeginElement("getMore", 18);
			writer.WriteValue((object)cursorId);
			writer.EndElement();
			writer.BeginElement("collection", 2);
			writer.WriteValue((object)collection);
			writer.EndElement();
			writer.BeginElement("batchSize", 16);
			writer.WriteValue((object)batchSize);
			writer.EndElement();
			if (db != null)
			{
				writer.BeginElement("$db", 2);
				writer.WriteValue((object)db);
				writer.EndElement();
			}
			writer.d();
			return writer.ToArray();
		}

		/// <summary>
		/// The listCollections command.
		/// </summary>
		public static byte[] Q(int version)
		{
			return A(version, null);
		}

		public static byte[] A(int version, string db)
		{
			BsonWriter writer = new BsonWriter(null);
			writer.R();
			writer.BeginElement("listCollections", 16);
			writer.WriteValue((object)1);
			writer.EndElement();
			writer.BeginElement("cursor", 3);
			writer.EndElement();
			if (db != null)
			{
				writer.BeginElement("$db", 2);
				writer.WriteValue((object)db);
				writer.EndElement();
			}
			writer.d();
			return writer.ToArray();
		}

		/// <summary>
		/// OP_MSG with one body section.
		/// </summary>
		public static byte[] R(int requestId, byte[] document)
		{
			MemoryStream body = new MemoryStream();
			Int32(body, 0);
			body.WriteByte(0);
			body.Write(document, 0, document.Length);
			return Message(requestId, 2013, body);
		}

		/// <summary>
		/// OP_MSG of a request; a command without "$db" gets the request's database.
		/// </summary>
		public static byte[] g(int requestId, QueryRequest request)
		{
			return R(requestId, WithDb(Body(request), request.o));
		}

		/// <summary>
		/// The command with a "$db" element naming the database added when it has none.
		/// </summary>
		internal static byte[] WithDb(byte[] command, string db)
		{
			BsonTreeReader parser = new BsonTreeReader(null);
			parser.B(command, 0, command.Length);
			BsonNode document = parser.Di().lb(0);
			for (int i = 0; i < document.ChildCount(); i++)
			{
				if (document.R(i).a == "$db")
				{
					return command;
				}
			}
			BsonWriter writer = new BsonWriter(null);
			writer.R();
			writer.BeginElement("$db", 2);
			writer.WriteValue((object)db);
			writer.EndElement();
			writer.d();
			byte[] tail = writer.ToArray();
			byte[] joined = new byte[command.Length + tail.Length - 5];
			Array.Copy(command, joined, command.Length - 1);
			Array.Copy(tail, 4, joined, command.Length - 1, tail.Length - 4);
			Array.Copy(BitConverter.GetBytes(joined.Length), joined, 4);
			return joined;
		}

		private static byte[] Message(int requestId, int opCode, MemoryStream body)
		{
			MemoryStream message = new MemoryStream();
			Int32(message, 16 + (int)body.Length);
			Int32(message, requestId);
			Int32(message, 0);
			Int32(message, opCode);
			body.WriteTo(message);
			return message.ToArray();
		}

		private static void Int32(Stream stream, int value)
		{
			stream.Write(BitConverter.GetBytes(value), 0, 4);
		}

		private static void CString(Stream stream, string text)
		{
			byte[] data = Encoding.UTF8.GetBytes(text);
			stream.Write(data, 0, data.Length);
			stream.WriteByte(0);
		}
	}
}
