/*
 * Exception that carries a numeric error code next to its message. The constructors chain down to
 * the full one, using code 0 and no inner exception when those are omitted.
 */
using System; 
namespace SharePointConnector{

internal class SoapException : Exception{
	private int code;
		/// <summary>
		/// Returns only the message of any exception.
		/// </summary>
		public static string MessageOf(Exception source_e){
			return source_e.Message;
		} //MessageOf

		  public SoapException(Exception e, int errorCode, string sqlErrorMessage) : base(sqlErrorMessage, e)
		{
			code=errorCode;
		} //SoapException

		public SoapException(int errorCode, string sqlErrorMessage): this( null, errorCode, sqlErrorMessage)
		{
		} //SoapException

		public SoapException(string sqlErrorMessage): this( 0, sqlErrorMessage)
		{
		} //SoapException

		public  virtual int GetErrorCode(){
			return code;
		}

		public  virtual string GetMessage(){
			return Message;
		}
	}// SoapException
}
