/*
 * Pairs an integer Kind with its Text; Empty is one shared token of kind 4 with empty text.
 */
using System;

namespace SharePointConnector
{
	class Token
	{
		public Token(int kind, System.String text)
		{
			Kind = kind;
			Text = text;
		}

		public int Kind;
		public System.String Text = "";

		internal static Token Empty = new Token(4, "");
	}
}
