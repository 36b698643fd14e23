/*
 * Forwards quality-of-service updates and handle closing to NSSystem, skipping updates with no
 * settings and clearing the handle once closed.
 */
namespace nsoftware.Sys.Internal.Public {
    internal sealed class QOSTranslator {
        public static void UpdateQOS(System.Net.Sockets.Socket receiver, System.Net.Sockets.Socket sender, ref nint hQOS, short serviceLevel, ref int flowID, int peakBandwidth) {
            var noSettingsSpecified = serviceLevel == 0 && peakBandwidth == 0;

            // With serviceLevel and peakBandwidth both zero, hQOS and flowID stay unchanged.
            if (!noSettingsSpecified) {
                nsoftware.Sys.Internal.Public.NSSystem.UpdateQOS(receiver, sender, null, ref hQOS, serviceLevel, ref flowID, peakBandwidth);
            }
        }

        public static void CloseQOS(ref nint hQOS) {
            var isQoSInUse = hQOS != System.IntPtr.Zero;

            if (isQoSInUse) {
                nsoftware.Sys.Internal.Public.NSSystem.QOSCloseHandle(hQOS);
                // Zeroing the handle makes a repeated close do nothing.
                hQOS = System.IntPtr.Zero;
            }
        }
    }
}
