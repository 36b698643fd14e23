using SharePointConnector;
namespace SharePointConnector{
internal class ByteBufferHolder{


		/// <summary>
		///  Appends the given bytes onto the buffer.
		/// </summary>
		public void Append(byte[] b){
			if (b != null)
				wbBuffer.AppendBytes(b);
		}//Append

		public byte[] GetBytes(){
			return wbBuffer.ToArray();
		}//GetBytes
		
		public int GetLength(){
			return wbBuffer.GetLength();
		}//GetLength
		ByteBuffer2 wbBuffer=new ByteBuffer2();

}//ByteBufferHolder
}
