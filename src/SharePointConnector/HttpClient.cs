using System;
using System.Text;

namespace SharePointConnector
{
    /// <summary>
    /// An HttpResponseReader whose last reply stays readable: its text (T, GetText) and bytes
    /// (GetBytes), also when it was the listener of a call sent by the caller; ReadText reads
    /// with a charset to use when the reply names none, ReadBytes returns the bytes.
    /// </summary>
    internal class HttpClient : HttpResponseReader
    {
        private string defaultCharset;

        public string ReadText(HttpCall call, string method, string charset)
        {
            y(call, method);
            defaultCharset = charset;
            return GetText();
        }

        public byte[] ReadBytes(HttpCall call, string method)
        {
            return y(call, method);
        }

        public new string D(HttpCall call, string method)
        {
            return ReadText(call, method, "utf-8");
        }

        public new string h(HttpCall call)
        {
            return D(call, "POST");
        }

        public string T()
        {
            return GetText();
        }

        public string GetText()
        {
            Encoding encoding = Encoding.UTF8;
            string charset = AttributeMatcher.Coalesce(GetCharset(), defaultCharset);
            if (!AttributeMatcher.IsNullOrEmpty(charset))
            {
                try
                {
                    encoding = Encoding.GetEncoding(charset);
                }
                catch (ArgumentException)
                {
                }
            }
            return encoding.GetString(GetReply());
        }

        public byte[] GetBytes()
        {
            return GetReply();
        }
    }
}
