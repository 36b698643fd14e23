namespace dgp220t
{
	/// <summary>
	/// Engine settings read from the connection properties, plus the server version and wire
	/// version learned at the handshake.
	/// </summary>
	internal sealed class EngineSettings
	{
		/// <summary>Database used when a table names none.</summary>
		public string u = "test";

		/// <summary>Separator of nested field names.</summary>
		public string cpx = ".";

		/// <summary>Joins the parts of a nested field name in schema files.</summary>
		public string FlattenSeparator = "_";

		/// <summary>Rows asked for per batch.</summary>
		public int BatchSize = 4096;

		/// <summary>Documents sampled when columns are discovered.</summary>
		public int SampleSize = 100;

		/// <summary>Server version.</summary>
		public ServerVersion ServerVersion = new ServerVersion();

		/// <summary>Highest wire version the server speaks.</summary>
		public int WireVersion;

		/// <summary>Queries may read from secondaries.</summary>
		public bool y = true;

		/// <summary>Queries are sent the way the shell sends them.</summary>
		public bool cpu;

		/// <summary>Reads use the find and aggregate commands rather than legacy queries.</summary>
		public bool cqh;

		/// <summary>Read preference mode; empty sends none.</summary>
		public string cpv = "";

		/// <summary>Values are shown as extended JSON rather than shell syntax.</summary>
		public bool cpw;

		/// <summary>Date format for date values.</summary>
		public string cqi = "yyyy-MM-dd'T'HH:mm:ss.fff'Z'";

		/// <summary>Time zone for date values.</summary>
		public kqi cqs = new kqi(System.TimeZoneInfo.Utc);

		/// <summary>How object id text is written.</summary>
		public ObjectIdFormat cqj = ObjectIdFormat.NORMAL;

		/// <summary>Whether column types come from one or several sampled values.</summary>
		public TypeDetectionScheme cqo = TypeDetectionScheme.MULTIPLE;

		/// <summary>UPDATE changes every matching document.</summary>
		public bool D = true;

		/// <summary>UPDATE inserts when nothing matches.</summary>
		public bool f;

		/// <summary>DELETE removes one matching document only.</summary>
		public bool W;

		/// <summary>Batch inserts are sent unordered.</summary>
		public bool cpy;

		/// <summary>Write concern is sent: w, journal and timeout.</summary>
		public bool cqp;

		public int cqq = 1;

		public bool x;

		public int cqr;

		/// <summary>Array positions in field names are kept as positions.</summary>
		public bool h = true;

		/// <summary>Aggregations may spill to disk.</summary>
		public bool i;

		/// <summary>INSERT generates an _id when the row has none.</summary>
		public bool l;
	}
}
