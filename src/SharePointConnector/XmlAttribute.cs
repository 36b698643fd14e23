/*
 * Holds a name, location, prefix and value, all starting empty. Equals compares either with a
 * string name, prefixed when a colon follows its first character, or with another attribute by
 * location and name. ToString writes prefix:name followed by the quoted value.
 */
using System;


namespace SharePointConnector
{
    internal class XmlAttribute : CloneableBase
    {
        private string _Name;
        private string _Location;
        private string _Prefix;
        private string _Value;

        public XmlAttribute()
        {
            this._Name = "";
            this._Location = "";
            _Prefix = "";
            _Value = "";
        }

        public bool MatchesName(string name)
        {
            // With prefix "x" and name "id", both "x:id" and "id" match, while "y:id" does not.
            if (name.IndexOf(":") > 0)
            {
                return name.Equals(_Prefix + ":" + this._Name);
            }

            return name.Equals(this._Name);
        }

        public override bool Equals(object other)
        {
            if (other is string)
            {
                return this.MatchesName((string)other);
            }

            if (other is XmlAttribute)
            {
                XmlAttribute located = (XmlAttribute)other;
                return this._Location.Equals(located._Location) &&
                       this._Name.Equals(located._Name);
            }

            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            TextBuffer stringBuffer = new TextBuffer();
            if (this._Prefix.Length > 0)
            {
                stringBuffer.Append(this._Prefix + ":");
            }

            // A double quote after the value's first character switches to single quotes, so the
            // value say "hi" gives name='say "hi"'.
            char delimiter = this._Value.IndexOf("\"") > 0 ? '\'' : '"'
                ;
            stringBuffer.Append(this._Name + "=" + delimiter + this._Value + delimiter)
            ;
            return stringBuffer.ToString();
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
