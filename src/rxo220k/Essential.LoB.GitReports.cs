/*
 * Handles an entry by mode character: 'a' clears flag bits in d and may copy V into the string w,
 * 'b' does nothing, and other modes call helpers. ResolveState returns f after helper calls.
 */
namespace rxo220k {
    internal partial class JCf {
        private static void ApplyMode(JCf.OKL entry, char mode, int offset) {
            if (mode == 'a') {
                // Mask 12 is bits 4 and 8; d = 4 enters, d = 6 does not.
                if ((entry.d & 2) == 0 && (entry.d & 12) != 0) {
                    PmX(entry, offset);
                }
                // Needs bits 16 and 2 both set: d = 18 enters, d = 16 does not.
                if ((entry.d & 18) == 18) {
                    System.Text.StringBuilder builder = new System.Text.StringBuilder(entry.V.Length);
                    for (int i = 0; i < entry.V.Length; i++) {
                        builder.Append((char)entry.V[i]);
                    }
                    entry.w = builder.ToString();
                    Xp(ref entry.V);
                    // -17 clears only bit 16, so the check above fails afterward.
                    entry.d = (ushort)(entry.d & -17);
                }
                // Runs on every 'a' path, clearing bits 4 and 8.
                entry.d = (ushort)(entry.d & -13);
                return;
            }
            if (mode != 'b') {
                ur(entry);
                if ((entry.d & 8) != 0) {
                    ub(entry);
                }
            }
        }

        private static int ResolveState(JCf.OKL entry) {
            JCf.OKL current = entry;
            if (current.f == 3) {
                ur(current);
                uE(current);
            }

            // f is read after the calls rather than before them.
            return current.f;
        }

        private static void ApplyModeForward(JCf.OKL entry, char mode, int offset) {
            ApplyMode(entry, mode, offset);
        }

        private static void Ignore(JCf.OKE owner, int index, JCf.OKL entry) {
        }
    }
}
