/*
 * Applies and releases QoS settings on a socket through a handle passed by reference, so both
 * calls share it.
 */
using System;
using System.Net.Sockets;

namespace HubSpotConnector
{
	#pragma warning disable 1591

	internal sealed class QosHelper
	{
		// methods
		public static void ApplyQos(Socket socket, Socket peerSocket, ref IntPtr qosHandle, short trafficType, ref int flowId, int flags) 
		{
			// With both zero, nothing is applied and the handle and flow id stay unchanged.
			if (trafficType != 0 || flags != 0) 
			{
				nsoftware.Sys.Internal.Public.NSSystem.UpdateQOS(socket, peerSocket, null, ref qosHandle, trafficType, ref flowId, flags);
			}
		}

		public static void ReleaseQosHandle(ref IntPtr qosHandle)
		{
			if (qosHandle != IntPtr.Zero) 
			{
				nsoftware.Sys.Internal.Public.NSSystem.QOSCloseHandle(qosHandle);
				// Zeroing the handle makes a repeated release do nothing.
				qosHandle = IntPtr.Zero;
			}
		}
	}
}

#pragma warning restore 1591
