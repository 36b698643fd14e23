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

        public string Concatenate()
        {
            TextBuilder2 builder = new TextBuilder2();
            for (int i = this.Items.o(); i > 0; i--)
            {
                builder.jFF(this.Items.T(this.Items.o() - i));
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
