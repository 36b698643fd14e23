namespace SharePointConnector
{
    /* 
     * Represents a value that can be either a string or a list of entries.
     * */
    sealed internal class ParameterEntry
    {
        /// <summary>
        /// value holds a string, a MessageList built by ReadList, or null.
        /// </summary>
        private string name;
        private object value;
        /**
         * On creation, store values
         * */
        public ParameterEntry(string name, object value)
        {
            this.name = name;
            this.value = value;
        }

        /**
         * Return the name
         * */
        public string Name()
        {
            return this.name;
        }

        /**
         * Return whether or not the Value is a string
         * */
        public bool IsString()
        {
            if (!(this.value is string))
            {
                return false;
            }

            return true;
        }

        /**
         * Return the number of items in the value
         * */
        public int ItemCount()
        {
            if (!(this.value is MessageList))
            {
                return 0;
            }

            // A string or null value counts as zero items.
            return ((MessageList)this.value).o();
        }

        /**
         * Return an item at the given index
         * */
        public ParameterEntry GetItem(int index)
        {
            // Throws InvalidCastException unless the value is a list. ReadList only ever adds
            // ParameterEntry items.
            return (ParameterEntry)((MessageList)this.value).T(index);
        }

        /**
         * Return the value as a string
         * */
        public string GetString()
        {
            // Returns null for list values rather than failing.
            if (!(this.value is string))
            {
                return null;
            }

            return (string)this.value;
        }
    }
}
