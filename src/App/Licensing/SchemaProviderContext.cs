using System;

namespace App.Licensing
{
	/// <summary>
	/// What a schema procedure sees of its connection: the log and the schema folder (Location).
	/// </summary>
	internal sealed class SchemaProviderContext
	{
		private readonly RequestContext context;

		public SchemaProviderContext(RequestContext context) {
			this.context = context;
		}

		public void Log(int level, string message) {
			context.Log(level, message);
		}

		/// <summary>
		/// The connection's Location with environment variables expanded, or null when not set;
		/// a leading %APPDATA% is the user's application-data folder on every platform.
		/// </summary>
		public string GetDefaultSchemaLocation() {
			string location = context.GetInput("Location");
			if (location != null && location.StartsWith("%APPDATA%", StringComparison.OrdinalIgnoreCase))
				location = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + location.Substring(9).Replace('\\', System.IO.Path.DirectorySeparatorChar);
			return PlatformFilter.IsNullOrEmpty(location) ? null : Environment.ExpandEnvironmentVariables(location);
		}
	}
}
