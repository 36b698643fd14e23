/*
 * Deletes nothing and reads nothing: it creates an S3 bucket. Execute builds an
 * HttpConnectionBase, applies the connection through the inherited ConfigureConnection, and passes
 * this object to context.D. It then applies the access policy, calls context.o with the bucket,
 * applies the shared request settings, and finally calls context.m. The callback methods are
 * listener hooks. Those for server messages, general messages, phase starts and payloads forward
 * to S3RequestHelper logging, certificate validation goes to the base class, and the rest are
 * empty.
 */
using System;
using EvdeFen.Sql;
using rxo301;
using rjE302;
using cla_zip;
using rxo226;
using rpG227;
using gla228;
using EvdeFen.SqlMigrationAPI;
using EvdeFen.Xml;

namespace SharePointConnector
{
	class S3CreateBucketOperation : S3ClientBase, ICommand, IRequestListener, HttpHandlerBase
	{
		private ConnectionContext connection;

		public string GetEndpointSuffix()
		{
			return "";
		}
		public void Execute(ConnectionContext aConnection)
		{
			// The field is set before any request work, because the logging callbacks below read
			// it and can run while the request is in progress.
			this.connection = aConnection;
			String bucket = aConnection.zH("Bucket");
			HttpConnectionBase context = new HttpConnectionBase();

			// The yD call and the UsePlatformHTTPClient setting are applied only when
			// AttributeMatcher.f() returns true; otherwise the context keeps its own client.
			if (AttributeMatcher.f())
			{
				AttributeMatcher.yD(aConnection, null);
				context.RB("UsePlatformHTTPClient=true");
			}

				// Any failure while applying the connection is rethrown as a ConnectorException
				// tagged S3CreateBucket, so nothing further is sent.
				try
				{
					ConfigureConnection(aConnection, context);

				}
				catch (Exception e)
				{
					throw new ConnectorException("S3CreateBucket", AttributeMatcher.fy(e));
				}

				context.D(this);

				// Of the three operations here, only bucket creation applies the AccessPolicy
				// input.
				S3RequestHelper.ApplyAccessPolicy(aConnection, context);

				context.o(bucket);

				S3RequestHelper.ApplyConnectionSettings(aConnection, context);

				context.m();

			//if everything goes well, set Bucket value as i presume its read from by the provider exec method
			aConnection.cO("Bucket", bucket);
			// These outputs are written only if every call above returned without throwing.
			aConnection.cA("Bucket Created", "Bucket " + bucket + " created.");
		}

		public void OnBucket(string aBucket, string anObject, string aVersion, string aRequestId)
		{
		}

		public void OnPhaseEnd(int aStatusCode)
		{
		}

		public void RecordServerMessage(int anErrorCode, string anErrorMessage)
		{
			// Server errors are only logged here, with sender -1, and Execute never checks them.
			S3RequestHelper.LogMessage(connection, -1, 1, "Error: " + anErrorCode, anErrorMessage);
		}

		public void OnFlags(int aStatusCode, int aSize, bool[] cancel)
		{
		}

		public void OnStatusMessage(string aBucket, string anObject)
		{
		}

		public void OnMessage(int aSender, string aMessage, string aString)
		{
			S3RequestHelper.LogMessage(connection, -1, 2, aString, aMessage);
		}

		public void OnAttribute(string aBucket, string anObject)
		{
		}

		public void OnObjectInfo(string aBucket, string anObject, string aVersion, long aSize, string anAccessKeyId, string aRequestId, string aRangeString, string aChecksumType,
			string aChecksum, bool multipart, bool isDir)
		{
		}

		public void OnPartEntry(int aStatusCode, string aResult, string aKey, long aSize, string anEtag, string aBucket, string aRequestId)
		{
		}

		public void OnProperty(string aBucket, string anObject)
		{
		}

		public void OnProgress(int aStatusCode, long aCurrentSize, long totalSize, int aPercentComplete)
		{
		}
		public void OnCertificateValidation(byte[] aBuffer, string aResult, string aContentType, string aCustomHeaderValue, bool[] aHandled)
		{
			// Certificate handling is left entirely to the base class.
			base.OnCertificateValidation(aBuffer, aResult, aContentType, aCustomHeaderValue, aHandled);
		}

		public void RecordClientMessage(string aString)
		{
		}

		public void OnPhaseStart(int aSender)
		{
			S3RequestHelper.LogMessage(connection, aSender, 1, "S3 " + ((aSender == 0) ? "Request" : "Response"), "Creating bucket.");
		}

		public void OnPayload(int aSender, long aSize, int aLength, byte[] aBuffer)
		{
			S3RequestHelper.LogBinary(connection, aSender, 3, "S3 " + ((aSender == 0) ? "Request" : "Response"), aBuffer);
		}
	}
}
