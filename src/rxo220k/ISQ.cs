/*
 * Declares ISQ as an empty class with no members.
 */
namespace rxo220k {
    class ISQ{
    }
}
