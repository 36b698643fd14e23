/*
 * A cluster exception with category "Cluster" and a fixed message, wrapping the given cause.
 */
using System;
namespace rxo220k
{
	internal sealed class NoMoreChannelsException : ClusterException
	{
		public NoMoreChannelsException(System.Exception inner) : base("Cluster", "No more channels.", inner)
		{
		}
	}
}
