/*
 * Holds only a shared, zero-length string array and nothing else.
 */
namespace rxo220k {
internal class WnQ {
private static string[] emptyItems = new string[0];
}
}
