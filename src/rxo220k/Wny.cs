/*
 * Holds one section line: its kind in y, its key in j, and its value or text in n.
 */
namespace rxo220k {
internal sealed class Wny {
public int y;
public string n;
public string j;
}
}
