namespace SharePointConnector
{
    /* 
     * Plain holder for a parameter key, its value, label and description.
     * */
    internal sealed class ParameterSet
    {
        internal string Key;
        internal string Value;
        internal string Label;
        internal string Description;

        /// <summary>
        /// The constructor sets nothing, so every field stays null until a caller assigns it.
        /// </summary>
        public ParameterSet()
        {
        }
    }
}
