/*
 * Deletes an S3 bucket by configuring an HttpConnectionBase the same way as bucket creation, but
 * with no access policy, and then calling context.n. Configuration failures are rethrown tagged
 * S3DeleteBucket. Only after the calls return does it output the bucket, success set to true, and
 * a message.
 */
using System;
using EvdeFen.Sql;
using rxo301;
using rjE302;
using cla_zip;
using rxo226;
using rpG227;
using gla228;

namespace SharePointConnector
{
	class S3DeleteBucketOperation : S3ClientBase, ICommand
	{
		public string GetEndpointSuffix()
		{
			return "";
		}
		public void Execute(ConnectionContext aConnection)
		{
			String bucket = aConnection.zH("Bucket");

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
				throw new ConnectorException("S3DeleteBucket", AttributeMatcher.fy(e));
			}

			context.D(this);

			context.o(bucket);

			S3RequestHelper.ApplyConnectionSettings(aConnection, context);

			context.n();

			//if everything goes well, set Bucket value as i presume its read from by the provider exec method
			aConnection.cO("Bucket", bucket);
			aConnection.cO("success", "true");
			aConnection.cA("Bucket Deleted", "Bucket " + bucket + " deleted.");
		}
	}
}
