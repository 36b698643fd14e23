/*
 * Holds four public strings, each starting empty instead of null.
 */
namespace rxo220k
{
    internal class IyJ
    {
        public string Q;

        public string A;

        public string T;

        public string L;

        public IyJ()
        {
            Q = "";
            A = "";
            T = "";
            L = "";
        }
    }
}
