/*
 * Applies socket QoS settings through NSSystem and closes QoS handles, taking handles by ref so
 * the caller's copy can be updated.
 */
using System;
using nsoftware.Sys.Internal.Public;
using System.Net.Sockets;

namespace App.Licensing
{
	internal sealed class QosNative
	{	
	public static void UpdateSocketQos(Socket p_o_socket, Socket p_o_peer_socket, ref IntPtr 
		p_o_qosflow, short p_o_priority, ref int p_o_token_bucket_rate, 
		int p_o_token_bucket_size)
	{
		// Priority and bucket size both zero means no QoS is applied; the rate alone is not
		// checked.
		bool flag = p_o_priority == 0 && p_o_token_bucket_size == 0;
		if (!flag)
		{
			NSSystem.UpdateQOS(p_o_socket, p_o_peer_socket, null, ref p_o_qosflow, 
			p_o_priority, ref p_o_token_bucket_rate, p_o_token_bucket_size);
			return;
		}

	}
	public static void CloseQosHandle(ref IntPtr p_o_qos_handle)
	{
		bool flag = p_o_qos_handle != IntPtr.Zero;
		if (flag)
		{
			NSSystem.QOSCloseHandle(p_o_qos_handle);
			// Resetting to zero makes later calls do nothing.
			p_o_qos_handle = IntPtr.Zero;
		}
		return;
	}
	}
}
