/*
 * Maps region names to Cloud Object Storage host names and builds request URLs from them. A static
 * constructor fills one shared dictionary, registering each region key once per storage-class
 * suffix, so us-south and us-south-cold resolve alike. BuildEndpointUrl and ResolveHostName read
 * that table. SignRequest adds a date header and a signed authorization value for key-based
 * access.
 */
using EvdeFen.Sql;
using System;

#nullable disable
namespace SharePointConnector
{
  internal class RegionEndpointResolver
  {
    /// <summary>
    /// The empty entry registers the bare region name itself as a key.
    /// </summary>
    private static readonly string[] StorageClassSuffixes = { "", "-standard", "-cold", "-flex", "-smart", "-vault" };

    private static PropertyDictionary RegionHosts;

    static RegionEndpointResolver()
    {
      RegionEndpointResolver.RegionHosts = new PropertyDictionary();
      string[,] regions =
      {
        { "us", "s3.us" },
        { "us-geo", "s3.us" },
        { "us-dallas", "s3.dal.us" },
        { "dal-us-geo", "s3.dal.us" },
        { "us-sanjose", "s3.sjc.us" },
        { "sjc-us-geo", "s3.sjc.us" },
        { "us-washington", "s3.wdc.us" },
        { "wdc-us-geo", "s3.wdc.us" },
        { "us-south", "s3.us-south" },
        { "us-east", "s3.us-east" },
        { "eu", "s3.eu" },
        { "eu-geo", "s3.eu" },
        { "eu-amsterdam", "s3.ams.eu" },
        { "ams-eu-geo", "s3.ams.eu" },
        { "eu-frankfurt", "s3.fra.eu" },
        { "fra-eu-geo", "s3.fra.eu" },
        { "eu-milan", "s3.mil.eu" },
        { "mil-eu-geo", "s3.mil.eu" },
        { "eu-es", "s3.eu-es" },
        { "eu-gb", "s3.eu-gb" },
        { "eu-germany", "s3.eu-de" },
        { "eu-de", "s3.eu-de" },
        { "ap", "s3.ap" },
        { "ap-geo", "s3.ap" },
        { "ap-tokyo", "s3.tok.ap" },
        { "tok-ap-geo", "s3.tok.ap" },
        { "ap-seoul", "s3.seo.ap" },
        { "seo-ap-geo", "s3.seo.ap" },
        { "ap-hongkong", "s3.hkg.ap" },
        { "hkg-ap-geo", "s3.hkg.ap" },
        { "ap-japan", "s3.jp-tok" },
        { "jp-osa", "s3.jp-osa" },
        { "jp-tok", "s3.jp-tok" },
        { "ap-sydney", "s3.au-syd" },
        { "au-syd", "s3.au-syd" },
        { "ams03", "s3.ams03" },
        { "che01", "s3.che01" },
        { "hkg02", "s3.hkg02" },
        { "mel01", "s3.mel01" },
        { "osl01", "s3.osl01" },
        { "sao01", "s3.sao01" },
        { "tor01", "s3.tor01" },
        { "seo01", "s3.seo01" },
        { "sng01", "s3.sng01" },
        { "mon01", "s3.mon01" },
        { "mex01", "s3.mex01" },
        { "mil01", "s3.mil01" },
        { "par01", "s3.par01" },
        { "sjc04", "s3.sjc04" },
        { "ca-tor", "s3.ca-tor" },
        { "br-sao", "s3.br-sao" }
      };
      // Example: the row eu-de, s3.eu-de yields six keys, eu-de, eu-de-standard, eu-de-cold,
      // eu-de-flex, eu-de-smart and eu-de-vault, all mapped to s3.eu-de.
      for (int index = 0; index < regions.GetLength(0); ++index)
      {
        foreach (string suffix in RegionEndpointResolver.StorageClassSuffixes)
          RegionEndpointResolver.RegionHosts.J(regions[index, 0] + suffix, regions[index, 1]);
      }
    }

    public static string BuildEndpointUrl(string region, string bucket, string key, string query)
    {
      // A null or empty region is rejected before any lookup, through ValidationErrorFactory.
      if (AttributeMatcher.IsNullOrEmpty(region))
        throw ValidationErrorFactory.CreateError("500", "A region could not be resolved for this bucket.", Array.Empty<object>());
      // A region containing a dot is taken as a host already and used as is; otherwise it is
      // looked up in the table.
      string host = (-1 == region.IndexOf('.') ? RegionEndpointResolver.ResolveHostName(region) : region);
      string baseUrl = "https://" + host;
      bucket = !AttributeMatcher.IsNullOrEmpty(bucket) ? "/" + bucket : "";
      string resourcePath = bucket + "/" + key;
      return baseUrl + resourcePath + query;
    }

    internal static string ResolveHostName(string region)
    {
      // Regions not in the table return null; only found hosts get the domain suffix appended.
      string host = (string) RegionEndpointResolver.RegionHosts.Get(region);
      if (host != null)
        host += ".cloud-object-storage.appdomain.cloud";
      return host;
    }

    public static void SignRequest(HttpRequest request, string url, string accessKey, string secretKey, string region)
    {
      // One timestamp feeds both the x-amz-date header and the signature. The header is added
      // first so that it is among the headers handed to the signer, which signs for service s3,
      // method get and an empty payload.
      DateTimeValue2 now = DateTimeValue2.D();
      request.AddHeader("x-amz-date", now.jSI("yyyyMMdd'T'HHmmssZ"));
      request.s(AwsRegionMapper.BuildAuthorizationHeader("s3", accessKey, secretKey, now, region, "get", url, "", request.GetHeaders()));
    }
  }
}
