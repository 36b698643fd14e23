/*
 * Mutable text wrapper over a TextBuffer offering string-style searches, comparisons, trimming and
 * length changes in place. Several edits rebuild the whole content through Set, which empties the
 * buffer before appending, so a null or empty string leaves it empty.
 */
using System;

namespace SharePointConnector{
internal class TextBuilder{


		private TextBuffer wbBuffer;

		public TextBuilder(){
			wbBuffer=new TextBuffer();
		}//TextBuilder

		public void Set(string s){
			wbBuffer.SetLength(0);
			if (!AttributeMatcher.IsNullOrEmpty(s))
				wbBuffer.Append(s);
		}//Set

		public void CopyFrom(TextBuilder gsb){
			Set(gsb.GetText());
		}//CopyFrom

		public void Clear(){
			wbBuffer.SetLength(0);
		}//Clear

		public string GetText(){
			return wbBuffer.ToString();
		}//GetText

		public int GetInt(){
			return AttributeMatcher.ParseInt(wbBuffer.ToString(),0);
		}//GetInt

		public byte[] GetByteArray(){
			return ConvertToByteArray(this.GetText());
		}//GetByteArray

		public int GetLength()
		{
			return wbBuffer.Length();
		}//GetLength

		/// <summary>
		/// Compares character by character from the start. An empty argument always matches, and
		/// one longer than the content never does.
		/// </summary>
		public bool StartsWith(string s)
		{
			if (s.Length > wbBuffer.Length()) return false;
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != wbBuffer.CharAt(i))
					return false;
			}
			return true;
		}//StartsWith

		public bool EndsWith(string s)
		{
			if (s.Length > wbBuffer.Length()) return false;
			// start is where the suffix would begin: for content "report" and "port", start is 2.
			int start = wbBuffer.Length()-s.Length;
			for (int i = start; i < wbBuffer.Length(); i++)
			{
				if (s[i-start] != wbBuffer.CharAt(i))
					return false;
			}
			return true;
		}//EndsWith

		public void TrimSpaces()
		{
			TrimChar(' ');
		}//TrimSpaces

		public void TrimChar(char c)
		{
			int x = 0;
			while (x < GetLength() && CharAt(x) == c) {x++;}
			KeepAtMost(x);
			x = GetLength();
			while (x > 0 && CharAt(x-1) == c) {x--;}
			SetLength(x);
		}//TrimChar

		public void AppendText(string s){
			wbBuffer.Append(s);
		} //AppendText

		/// <summary>
		/// The digits come from string concatenation, which uses the number's default ToString.
		/// </summary>
		public void AppendInt(int i){
				wbBuffer.Append(""+i);
		} //AppendInt

		public void AppendLong(long l){
			wbBuffer.Append(""+l);
		} //AppendLong

		public char CharAt(int i)
		{
			return wbBuffer.CharAt(i);
		} //CharAt

		public void AppendChar(char c)
		{
			wbBuffer.Append(c);
		} //AppendChar

		public void KeepLeft(int i)
		{
			this.Set((StringHelper.y(wbBuffer, i)));
		} //KeepLeft

		public void Substring(int i, int j)
		{
			this.Set((StringHelper.y(wbBuffer, i, j)));
		} //Substring

		public bool Contains(string s)
		{
			return AttributeMatcher.gJ(wbBuffer.ToString(), s);
		} //Contains

		public bool EqualsIgnoreCase(string s)
		{
			return AttributeMatcher.EqualsIgnoreCase(wbBuffer.ToString(),s);
		} //EqualsIgnoreCase

		public int IndexOf(string s)
		{
			return wbBuffer.IndexOf(s);
		} //IndexOf

		public int IndexOfFrom(string s, int i)
		{
			return wbBuffer.IndexOf(s,i);
		} //IndexOfFrom

		/// <summary>
		/// The char is turned into a one-character string so that the string search of TextBuffer
		/// can be used.
		/// </summary>
		public int IndexOfCharFrom(char c, int i)
		{
			return wbBuffer.IndexOf(""+c, i);
		} //IndexOfCharFrom

		public int LastIndexOf(string s)
		{
			return wbBuffer.LastIndexOf(s);
		} //LastIndexOf

		public int LastIndexOfChar(char c)
		{
			return wbBuffer.LastIndexOf(""+c);
		} //LastIndexOfChar

		public string ToUpperText()
		{
			return wbBuffer.ToString().ToUpper();
		} //ToUpperText

		/// <summary>
		/// Only the first occurrence is replaced; when s1 is absent, nothing changes.
		/// </summary>
		public void ReplaceFirst(string s1, string s2)
		{
			int i = wbBuffer.IndexOf(s1);

			if (i > -1)
				wbBuffer.Replace(i,i+s1.Length,s2);
		} //ReplaceFirst

		/// <summary>
		/// Shrinking rebuilds the content from its first i characters, while growing pads with
		/// spaces, so "ab" with length 4 becomes "ab" plus two spaces.
		/// </summary>
		public void SetLength(int i){
			if (GetLength() != i){
				if (GetLength() > i){
					Substring(0,i);
				}else{
					for (int j=GetLength(); j<i; j++)
					{
						AppendChar(' ');
					}
				}
			}
		}//SetLength
 
		/// <summary>
		/// Caps i at the current length before keeping that many leading characters.
		/// </summary>
		public void KeepAtMost(int i)
		{
			if (i > GetLength())
				i = GetLength();
			KeepLeft(i);
		} //KeepAtMost

		public void AppendEscaped(string s)
		{
			AppendText(AttributeMatcher.DS(s));
		} //AppendEscaped

		public void AppendUnescaped(string s)
		{
			AppendText(AttributeMatcher.DV(s));
		} //AppendUnescaped

		public void AppendNormalized(string s)
		{
			AppendText(AttributeMatcher.Dh(s));
		} //AppendNormalized



		/// <summary>
		/// Each character is cast to a byte, which keeps only its low 8 bits: 'A' gives 65, while
		/// U+0141 gives 0x41.
		/// </summary>
		private byte[] ConvertToByteArray(string s)
		{
			byte[] b=new byte[s.Length];
			for (int i=0;i<s.Length;i++)
			{
				b[i]=(byte)s[i];
			}
			return b;
		} //ConvertToByteArray

}//TextBuilder
}
