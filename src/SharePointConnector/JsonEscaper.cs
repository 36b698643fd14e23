using EvdeFen.Sql;
using SharePointConnector;

namespace SharePointConnector
{
	internal class JsonEscaper
	{
		public static string Escape(string text)
		{
			TextBuffer builder=new TextBuffer();
			for(int i = 0; text != null && i < text.Length; i = i + 1)
			{
				char ch=text[i];
				// Quotes and backslashes fall within this range, so they are written as
				// \u escapes like the characters outside it.
				if(ch>=' ' && ch<='~' && ch!='"' && ch!='\\')
				{
					builder.Append(ch);
				}
				else
				{
					builder.Append("\\u");
					builder.Append(string.Format("{0:x4}",(int)ch));
				}
			}
			return builder.ToString();
		}
	}
}
