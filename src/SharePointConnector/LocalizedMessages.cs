/*
 * Keeps one shared instance holding a ValueMap built from a fixed list of string pairs, and
 * Localize returns text for a message through it. The static constructor creates Instance before
 * the type is first used. The instance constructor passes each pair to messages.MI. Localize hands
 * the caller's message to messages.D only when its selector equals ResourceHelper.F. It uses that
 * result in place of the message unless AttributeMatcher.IsNullOrEmpty accepts it, and otherwise
 * returns the caller's own text.
 */
namespace SharePointConnector
{
	/// <summary>
	/// Message Served from the message table.
	/// </summary>
	internal class LocalizedMessages : ResourceBase
	{
		/// <summary>
		/// Assigned by the static constructor; since the instance constructor is protected, outside
		/// callers reach the table through this field.
		/// </summary>
		public static LocalizedMessages Instance;

		private ValueMap<string, string> messages;

		/// <summary>
		/// The runtime runs this before Instance or any other static member is first read, so the
		/// instance constructor has finished before Instance is handed out.
		/// </summary>
		static LocalizedMessages()
		{
			Instance=new LocalizedMessages();
		}

		#region Constructor

		/// <summary>
		/// Creates a new Message.
		/// </summary>
		protected LocalizedMessages()
		{
			// Each instance gets its own map, and the pairs below are passed to it in order; in
			// most pairs the second string is identical to the first.
			messages=new ValueMap<string, string>();
			messages.MI("Cannot read bytes from the stream.","Cannot read bytes from the stream.");
			messages.MI("Cannot write bytes to the stream.","Cannot write bytes to the stream.");
			// Its second string differs in wording from the first, unlike most pairs.
			messages.MI("The request operation timed out.","The request operation is timeout.");
			messages.MI("This operation is not supported.","The operation is not supported.");
			// Both strings of this pair use {0} and {1}, so either can be passed to string.Format
			// with the same two arguments.
			messages.MI("The {0} protocol is not supported in this version of {1}.","The {0} protocol is not supported in this version of {1}.");
			messages.MI("The remoting server can't write to the log file at '{0}'. Error: {1}.","The remoting server can't write to the log file at '{0}'. Error: {1}.");
			messages.MI("The connection string cannot be empty.","The connection string cannot be empty.");
			messages.MI("The database [{0}] connection string is {1}.","The database [{0}] connection string is {1}.");
			messages.MI("Connection test successful.","Test connection successful.");
			// Here the second string uses {0} but not {1}; string.Format ignores an unused
			// argument, so a value passed as {1} does not appear in that text.
			messages.MI("{0} running on port {1}.","{0} remoting server starts.");
			messages.MI("{0} remoting server is starting.","{0} remoting server is starting.");
			messages.MI("Local port: {0}.","Local port: {0}.");
			messages.MI("Error: {0}","Error: {0}");
			messages.MI("The remoting daemon cannot be started.","The remoting daemon could not be started.");
			messages.MI("Display this help and exit.","Display this help and exit.");
			messages.MI("The database that clients will use to connect. If multiple databases are specified in the config file, connections are allowed to only the database specified on the command line.","The database that clients will use to connect. If multiple databases are specified in the config file, connections are allowed to only the database specified on the command line.");
			messages.MI("The user allowed to connect. Use a configuration file to configure multiple users. If a user is specified on the command line, then only that user is given access.","The user allowed to connect. Use a configuration file to configure multiple users. If a user is specified on the command line, then only that user is given access.");
			messages.MI("The password for the user specified with the user option. If both user and password are set on the command line, the users section in the config file is ignored.","The password for the user specified with the user option. If both user and password are set on the command line, the users section in the config file is ignored.");
			messages.MI("The connection string used to connect to the data source being surfaced.  If no connection string is specified on the command line, the connection string is read from the config file.","The connection string used to connect to the data source being surfaced.  If no connection string is specified on the command line, the connection string is read from the config file.");
			// The defaults named in these help texts, such as port, connection limit and timeout,
			// are text only; nothing in this class reads or applies them.
			messages.MI("The port number to use to listen for TCP/IP connections. The default is 3306.","The port number to use to listen for TCP/IP connections. The default is 3306.");
			messages.MI("The maximum number of allowed TCP/IP connections. The default value is 25 connections.","The maximum number of allowed TCP/IP connections. The default value is 25 connections.");
			messages.MI("The session timeout time in seconds. The default is 20.","The session timeout time in seconds. The default is 20.");
			messages.MI("The path of the configuration file for the daemon.","The path of configuration file for the daemon.");
			// The second string differs only by a colon after "options are".
			messages.MI("The protocol used for remoting. The options are MYSQL or TDS. The default value is MYSQL.","The protocol used for remoting. The options are: MYSQL or TDS. The default value is MYSQL.");
			messages.MI("The path of the logfile.","The path of the logfile.");
			// The second string lists the options with a comma instead of "or".
			messages.MI("The verbosity of the log. The options are 1 (errors only) or 2 (informational). The default is 1.","The verbosity of the log. The options are 1 (errors only), 2 (informational). The default is 1.");
			messages.MI("The database to test the connection with. If this property is not specified, the default database is used.","The database to test the connection with. If this property is not specified, the default database is used.");
			messages.MI("Displays the NodeId of this machine.","Displays the NodeId of this machine.");
			messages.MI("Displays the version of the driver.","Displays the version of the driver.");
			messages.MI("Installs the license on this machine. This option will prompt you for the type of license and other details.","Installs the license on this machine. This option will prompt you for the type of license and other details.");
			messages.MI("Install remoting service.","Install remoting service.");
			messages.MI("Uninstall remoting service.","Uninstall remoting service.");
			messages.MI("Incoming connection request from {0}:{1}.","Incoming connection request from: {0}:{1}.");
			messages.MI("User {0} connected from {1}:{2}.","User {0} connected from {0}:{1}.");
			messages.MI("The query failed: '{0}'.","The query fails, the reason is '{0}'.");
			messages.MI("The {0} was successful: {1} affected results ({2} ms).","The {0} was successful: {1} affected results ({2} ms).");
			messages.MI("The {0} failed: {1}. Error: {2}.","The {0} failed: {1}. Error: {2}.");
			messages.MI("The DSN '{0}' does not exist.","The DSN '{0}' does not exist.");
			// An escaped \' is a plain apostrophe in a C# string literal, so these strings hold an
			// ordinary single quote.
			messages.MI("The database '{0}' doesn\'t exist.","The database '{0}' doesn\'t exist.");
			messages.MI("Invalid operation.","Invalid operation.");
			messages.MI("Selected database \'{0}\'.", "Selected database \'{0}\'.");
			// The second string is in Japanese and places the three placeholders in a different
			// sentence order; a caller formatting it still supplies the same three arguments as
			// {0}, {1} and {2}.
			messages.MI("Access denied for user \'{0}\'@\'{1}\'. {2}", "ユーザー\'{0}\'@\'{1}\'.{2}に対して、アクセスが却下されました。");
			messages.MI("The user {0} does not have the permission for {1}", "The user {0} does not have the permission for {1}");
			messages.MI("The \'{0}\' value for parameter {1} in function \'{2}\' is invalid.","The \'{0}\' value for parameter {1} in function \'{2}\' is invalid.");
			messages.MI("The Query on multiple databases is not supported.","The Query on multiple databases is not supported.");
			// These scheduling messages carry timing and counter values through placeholders, and
			// their two strings are identical.
			messages.MI("Enqueue {0},ts={1}(ms),total={2},used={3},len={4}.","Enqueue {0},ts={1}(ms),total={2},used={3},len={4}.");
			messages.MI("Schedule incoming packet,ts={0}(ms),wait={1}(ms),cost={2}(ms),n={3}.","Schedule incoming packet,ts={0}(ms),wait={1}(ms),cost={2}(ms),n={3}.");
			messages.MI("Failed attempt to schedule incoming packet,ts={0}(ms),wait={1}(ms),n={2}.","Failed attempt to schedule incoming packet,ts={0}(ms),wait={1}(ms),n={2}.");
			messages.MI("Create thread to schedule incoming packet,ts={0}(ms),total={1},used={2},n={3}","Create thread to schedule incoming packet,ts={0}(ms),total={1},used={2},n={3}");
			messages.MI("Thread to schedule {0} exited,ts={1}(ms),lifecycle={2}(ms),total={3},used={4},n={5}","Thread to schedule {0} exited,ts={1}(ms),lifecycle={2}(ms),total={3},used={4},n={5}");
			messages.MI("Fatal exception to schedule incoming packet,ts={0}(ms),n={1},{2}","Fatal exception to schedule incoming packet,ts={0}(ms),n={1},{2}");
			messages.MI("Invalid connection. The current connection could be disconnected or not be available.{0},{1}","Invalid connection. The current connection could be disconnected or not be available.{0},{1}");
			messages.MI("No selected database.","No selected database.");
			messages.MI("This application is unable to connect to EvdeFen Connect Cloud due to a large number of metadata requests. Please reach out to support@evdefen.com for help resolving this issue.","This application is unable to connect to EvdeFen Connect Cloud due to a large number of metadata requests. Please reach out to support@vendor.example for help resolving this issue.");
			messages.MI("Insufficient filtering condition in WHERE clause for system table \'{0}\'","Insufficient filtering condition in WHERE clause for system table \'{0}\'");
			// The \" escapes put literal double quotes around the setting name in both strings.
			messages.MI("Require more threads to schedule SMP packet,max={0},used={1},n={2}. Please set an appropriate value for \"MaxSmpThreadNum\".","Require more threads to schedule SMP packet,max={0},used={1},n={2}. Please set an appropriate value for \"MaxSmpThreadNum\".");
		}

		#endregion Constructor

		#region Localize(string a, string b)

		/// <summary>
		/// Returns the text from the message table for a message.
		/// </summary>
		/// <param name="a">Selector compared with ResourceHelper.F.</param>
		/// <param name="b">Message text.</param>
		/// <returns>The text from the table, or the message itself if there is none.</returns>
		public string Localize(string a,string b)
		{
			// Starts with the caller's own text, which is returned unchanged for any selector
			// other than ResourceHelper.F.
			string c=b;
			// A null selector throws NullReferenceException here, because Equals is called on it.
			if(a.Equals(ResourceHelper.F))
			{
				// The caller's message is passed whole to messages.D, and the result replaces the
				// message below unless it is rejected.
				string d=messages.D(b);
				// A lookup result that AttributeMatcher.IsNullOrEmpty accepts is discarded, and the original
				// message is kept.
				if(!AttributeMatcher.IsNullOrEmpty(d))
				{
					c=d;
				}
			}
			return(c);
		}

		#endregion Localize(string a, string b)
	}
}
