/*
 * Deletes one object from an S3 bucket. Execute configures an HttpConnectionBase in the same order
 * as the bucket operations and then calls context.NT with the object name. This class also acts as
 * the request listener. RecordServerMessage caches the server's error code and message, and after
 * NT returns, Execute throws that cached pair as a ProviderException instead of writing the
 * success outputs. The other callbacks either log through S3RequestHelper or do nothing.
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

namespace SharePointConnector
{
	class S3DeleteObjectOperation : S3ClientBase, ICommand, IRequestListener, HttpHandlerBase
	{
		private ConnectionContext connection;

		public string GetEndpointSuffix()
		{
			return "";
		}
		public void Execute(ConnectionContext aConnection)
		{
			// This must be set before the request starts, because RecordServerMessage and the
			// other logging callbacks use it.
			connection = aConnection;
			String bucket = aConnection.zH("Bucket");
			String objectName = aConnection.zH("Object");
			HttpConnectionBase context = new HttpConnectionBase();

			if (AttributeMatcher.f())
			{
				AttributeMatcher.yD(aConnection, null);
				context.RB("UsePlatformHTTPClient=true");
			}

			try
			{
				ConfigureConnection(aConnection, context);
			}
			catch (Exception e)
			{
				// Failures while applying the connection to the context surface as a
				// ConnectorException tagged S3DeleteObject before any request is made.
				throw new ConnectorException("S3DeleteObject", AttributeMatcher.fy(e));
			}

			context.D(this);

			context.o(bucket);

			S3RequestHelper.ApplyConnectionSettings(aConnection, context);

			context.NT(objectName);

			//Check for an AWS error and throw it if needed
			if (errorCode != -1 && errorMessage != null) {
				// The message joins the cached code and text. For example, code 404 with message
				// "Not Found" gives "404: Not Found".
				throw new ProviderException(errorCode + ": " + errorMessage);
			}

			//if everything goes well, set Bucket and Object value as i presume its read from by the provider exec method
			aConnection.cO("Bucket", bucket);
			aConnection.cO("Object", objectName);
			aConnection.cO("success", "true");
			aConnection.cA("Object Deleted", "Object " + objectName + " in bucket " + bucket + " deleted.");
		}

		public void OnBucket(string aBucket, string anObject, string aVersion, string aRequestId)
		{
		}

		public void OnPhaseEnd(int aStatusCode)
		{
		}

		public void RecordServerMessage(int anErrorCode, string anErrorMessage)
		{
			//Cache the error so that it can be thrown once the operation completes
			errorCode = anErrorCode;
			// Both values are stored so that Execute can throw them once NT returns; logging alone
			// would let the success outputs be written.
			errorMessage = anErrorMessage;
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

		public void RecordClientMessage(string aString)
		{
		}

		public void OnPhaseStart(int aSender)
		{
			S3RequestHelper.LogMessage(connection, aSender, 1, "S3 " + ((aSender == 0) ? "Request" : "Response"), "Deleting object.");
		}

		public void OnPayload(int aSender, long aSize, int aLength, byte[] aBuffer)
		{
			S3RequestHelper.LogBinary(connection, aSender, 3, "S3 " + ((aSender == 0) ? "Request" : "Response"), aBuffer);
		}

		// Cached values indicating an error
		private int errorCode = -1;
		private string errorMessage = null;
	}
}
