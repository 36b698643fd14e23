/*
 * Holds one piece of a number-format string as a numeric kind plus its text.
 */
namespace SharePointConnector {
    /**
     * フォーマット文字トークン
     */
    internal sealed class FormatToken {
        /*字段*/public int Kind;
        /*字段*/public string Text = "";
        /// <summary>
        /// Kind 4 with empty text is the shared marker for end of input or no token.
        /// </summary>
        public static FormatToken Empty = new FormatToken(4, "");
        
        /*构造函数*/public FormatToken(int /*参数*/ kind, string /*参数*/ text) {
            this.Kind = kind;
            Text = text;
        }
    }
}
