/*
 * An exception that carries a category as well as its message, and keeps a combined text. For
 * example, category "Cluster" with message "No more channels." gives "Cluster -- No more
 * channels."; a null category becomes empty.
 */
using System;
namespace rxo220k
{
	internal class ClusterException : System.Exception
	{
		private string category;

		private string fullMessage;

		public ClusterException(string category, string message) : base(message)
		{
			this.category = category;
			this.fullMessage = ((category == null) ? "" : category) + " -- " + message;
		}

		public ClusterException(string category, string message, System.Exception inner) : base(message, inner)
		{
			this.category = category;
			this.fullMessage = ((category == null) ? "" : category) + " -- " + message;
		}
	}
}
