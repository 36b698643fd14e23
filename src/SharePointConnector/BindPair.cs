/*
 * One link between coders: output stream InStream of coder InCoder feeds input stream OutStream of
 * coder OutCoder, as FolderCoder binds them.
 */
namespace SharePointConnector
{
	/// <summary>
	/// 順次接続フォルダのコーダ間の対応付けクラス
	/// </summary>
	internal sealed class BindPair {
		public int InCoder;
		public int InStream;
		public int OutCoder;
		public int OutStream;

		public BindPair(int inCoder, int inStream, int outCoder, int outStream) {
			InCoder = inCoder;
			InStream = inStream;
			OutCoder = outCoder;
			OutStream = outStream;
		}
	}
}
