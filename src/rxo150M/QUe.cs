/*
 * o yields null; h casts a to Hc and passes um a new QiG and a.vN().
 */
namespace rxo150M
{
    internal class QUe : Ui
    {
        public string o()
        {
            string a = null;
            return a;
        }

        public void h(Hm a)
        {
            ((Hc)((object)a)).um(new QiG(), a.vN());
        }
    }
}
