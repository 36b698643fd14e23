/*
 * Forwards both m and R to a private QUi instance created with this object, returning its results
 * unchanged.
 */
namespace rxo150M
{
    internal class QUQ : id
    {
        private QUi inner = new QUi();
        public override oW<string> m()
        {
            oW<string> result = this.inner.m();
            return result;
        }
        public override string R(string a, Qm b)
        {
            string result = this.inner.R(a, b);
            return result;
        }
    }
}
