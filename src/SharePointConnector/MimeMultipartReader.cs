using System;
using System.Collections.Generic;
using System.Text;

namespace SharePointConnector
{
    /// <summary>
    /// MIME multipart reader (a batch reply): the message headers (J(text), e.g. "Content-Type:
    /// multipart/mixed; boundary=..."), the body (p), then J() splits it; y() is the number of parts
    /// and v(i) the text of part i (its own headers included).
    /// </summary>
    internal class MimeMultipartReader
    {
        private readonly StringBuilder headers = new StringBuilder();
        private string body = "";
        private readonly List<string> parts = new List<string>();

        public void J(string text)
        {
            // Each header line ends with CRLF so that Boundary() can split on it. Headers build up
            // across calls and are never cleared.
            headers.Append(text).Append("\r\n");
        }

        public void p(string text)
        {
            body = text ?? "";
        }

        public void J()
        {
            // The list is cleared first, so calling J() again does not duplicate parts.
            parts.Clear();
            string boundary = Boundary();
            if (boundary == null)
            {
                throw new ParseException("MIME", "No multipart boundary in the message headers.");
            }
            string delimiter = "--" + boundary;
            // Any text before the first delimiter is skipped.
            int start = body.IndexOf(delimiter, StringComparison.Ordinal);
            while (start >= 0)
            {
                start += delimiter.Length;
                // A "--" right after the delimiter marks the closing delimiter. For example, with
                // boundary "b", the body "--b\r\nA\r\n--b\r\nB\r\n--b--" gives the parts "A" and
                // "B".
                if (string.CompareOrdinal(body, start, "--", 0, 2) == 0)
                {
                    break;
                }
                int next = body.IndexOf("\r\n" + delimiter, start, StringComparison.Ordinal);
                // If there is no closing delimiter, the rest of the body becomes the last part.
                int end = next < 0 ? body.Length : next;
                parts.Add(body.Substring(start, end - start).TrimStart('\r', '\n'));
                // Adding 2 skips the CRLF, so start points at the next delimiter.
                start = next < 0 ? -1 : next + 2;
            }
        }

        public int y()
        {
            return parts.Count;
        }

        public string v(int index)
        {
            // An index outside 0..y()-1 throws ArgumentOutOfRangeException.
            return parts[index];
        }

        private string Boundary()
        {
            foreach (string line in headers.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon < 0 || !line.Substring(0, colon).Trim().Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                foreach (string parameter in line.Substring(colon + 1).Split(';'))
                {
                    string[] pair = parameter.Split(new[] { '=' }, 2);
                    if (pair.Length == 2 && pair[0].Trim().Equals("boundary", StringComparison.OrdinalIgnoreCase))
                    {
                        // The first Content-Type line with a boundary parameter wins. Surrounding
                        // quotes are removed.
                        return pair[1].Trim().Trim('"');
                    }
                }
            }
            return null;
        }
    }
}
