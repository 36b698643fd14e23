/*
 * A MimeMessage fixed to type "X12" with file name "edi.dat".
 */
namespace SharePointConnector
{
	
	sealed class X12DefaultOutput : MimeMessage
	{
		public X12DefaultOutput() : base("", "X12", "edi.dat")
		{
		}
	}
}
