/*
 * Collects the strings handed to it, either directly or as the sink of a LineReaderBase, and joins
 * them in the order they were added.
 */
namespace SharePointConnector
{
    internal class TextNode : IQuery
    {
        public bool HasItems()
        {
            return this.Items.v();
        }

        public virtual void Accept(LineReaderBase reader)
        {
            reader.SetSink(this);
            reader.ReadNext();
        }

        public virtual void Add(string text)
        {
            this.Items.Add(text);
        }

        void IQuery.W(string text) { Add(text); }

        public string Concatenate()
        {
            TextBuffer builder = new TextBuffer();
            // i counts down from the item count to 1, so count - i visits indices from 0 upward;
            // three items are joined as 0, 1, 2.
            for (int i = this.Items.o(); i > 0; i--)
            {
                builder.Append(this.Items.T(this.Items.o() - i));
            }
            return builder.ToString();
        }

        public void Clear()
        {
            this.Items.Clear();
        }

        internal ObjectList Items = new ObjectList();
    }
}
