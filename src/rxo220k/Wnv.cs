/*
 * Declares an empty class with only a public parameterless constructor.
 */
namespace rxo220k {
internal class Wnv {
public Wnv() {
}
}
}
