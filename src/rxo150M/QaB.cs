/*
 * Holds one named element's attributes, its accumulated text, a prefix and suffix that wrap that
 * text, and a boolean flag. Attributes are copied in from a list and read back by key, and text is
 * appended with A and read either raw with e() or wrapped with p().
 */
namespace rxo150M
{
    internal sealed class QaB
    {
        public QaB(string name)
        {
            this.name = name;
        }

        public bool r()
        {
            return this.flag;
        }

        public void e(bool value)
        {
            this.flag = value;
        }

        /// <summary>
        /// Each element of items is cast to QSd, so the list must hold only QSd values; the key for
        /// each one comes from its J().
        /// </summary>
        public void G(QBz items)
        {
            for (int i = 0; i < items.V(); i++)
            {
                QSd item = (QSd)items.U(i);
                this.attributes.D(item.J(), item);
            }
        }

        public void A(string text)
        {
            this.content.Lu(text);
        }

        public void f(string value)
        {
            this.prefix = value;
        }

        public void U(string value)
        {
            this.suffix = value;
        }

        public string e()
        {
            return this.content.O();
        }

        public string p()
        {
            return this.prefix + this.e() + this.suffix;
        }

        /// <summary>
        /// Returns the attribute's D() value, or the empty string when the key is absent.
        /// </summary>
        public string p(string key)
        {
            string result;
            if (this.attributes.D(key))
            {
                QSd item = this.attributes.M(key);
                result = item.D();
            }
            else
            {
                result = "";
            }
            return result;
        }

        private string name = "";

        private QLi<string, QSd> attributes = new QLi<string, QSd>();

        private ier content = new ier();

        private string prefix = "";

        private string suffix = "";

        private string extra = "";

        private bool flag = false;
    }
}
