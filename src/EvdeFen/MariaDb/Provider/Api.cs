/*
 * Wraps two QoS calls: a socket's QoS update is skipped when both the traffic type and the flags
 * are zero, and a nonzero handle is closed and then reset to zero.
 */
using nsoftware.Sys.Internal.Public;
using System;
using System.Net.Sockets;

namespace EvdeFen.MariaDb.Provider
{
    internal sealed class Api
    {
        public static void UpdateSocketQos(Socket socket, Socket remoteSocket, ref IntPtr qosHandle, short trafficType, ref int flowId, int flags)
        {
            // With no traffic type and no flags, the update call is not made, so qosHandle and
            // flowId keep their values.
            bool noQos = (trafficType == 0 && flags == 0);
            if (!noQos)
            {
                NSSystem.UpdateQOS(socket, remoteSocket, null, ref qosHandle, trafficType, ref flowId, flags);
            }
        }

        public static void CloseQosHandle(ref IntPtr qosHandle)
        {
            bool isEmpty = qosHandle == IntPtr.Zero;
            if (!isEmpty)
            {
                NSSystem.QOSCloseHandle(qosHandle);
                // Resetting the handle makes a second call a no-op instead of closing the same
                // handle again.
                qosHandle = IntPtr.Zero;
            }
        }
    }
}
