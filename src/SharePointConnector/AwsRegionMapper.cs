/*
 * Translates between friendly region names such as oregon and AWS region codes, builds amazonaws
 * endpoints from either form, and signs HTTP requests with AWS Signature Version 4. SignRequest
 * drives the signing. It stamps x-amz-date, reads the service and region from the endpoint host,
 * and gets the header value from BuildAuthorizationHeader, which builds the canonical request, the
 * string to sign and the HMAC chain in ComputeSignature. RegionDomains is shared static state: its
 * keys are the names ValidateRegion accepts, and its values are the suffix BuildEndpoint appends.
 * Unknown friendly names fail through DynamoDbErrorMessages with code 400.
 */
namespace SharePointConnector
{
    using System;

    using System.Data;

    using System.Xml.Serialization;

    using System.Data.Common;

    internal class AwsRegionMapper
    {

        /// <summary>
        /// Keys are lowercase friendly names; values are the domain that follows amazonaws, com.cn
        /// for the two China regions and com for the rest. Replacing this map changes which names
        /// ResolveRegion accepts.
        /// </summary>
        public static ValueMap<string, string> RegionDomains = null;

        static AwsRegionMapper () {
            RegionDomains = new ValueMap<string, string>();
            RegionDomains.MI("ohio", "com");
            RegionDomains.MI("northernvirginia", "com");
            RegionDomains.MI("northerncalifornia", "com");
            RegionDomains.MI("oregon", "com");
            RegionDomains.MI("capetown", "com");
            RegionDomains.MI("hongkong", "com");
            RegionDomains.MI("jakarta", "com");
            RegionDomains.MI("mumbai", "com");
            RegionDomains.MI("osaka-local", "com");
            RegionDomains.MI("seoul", "com");
            RegionDomains.MI("singapore", "com");
            RegionDomains.MI("sydney", "com");
            RegionDomains.MI("tokyo", "com");
            RegionDomains.MI("central", "com");
            RegionDomains.MI("frankfurt", "com");
            RegionDomains.MI("ireland", "com");
            RegionDomains.MI("london", "com");
            RegionDomains.MI("milan", "com");
            RegionDomains.MI("paris", "com");
            RegionDomains.MI("stockholm", "com");
            RegionDomains.MI("zurich", "com");
            RegionDomains.MI("bahrain", "com");
            RegionDomains.MI("uae", "com");
            RegionDomains.MI("saopaulo", "com");
            RegionDomains.MI("govcloudeast", "com");
            RegionDomains.MI("govcloudwest", "com");
            RegionDomains.MI("beijing", "com.cn");
            RegionDomains.MI("ningxia", "com.cn");
        }
        private AwsRegionMapper() { // Suppress default constructor for noninstantiability.
        }


        /// <summary>
        /// Validates against RegionDomains, so only its keys resolve; an unknown name throws
        /// instead of returning an empty string.
        /// </summary>
        public static string ResolveRegion(string region)
        {
            return LookupRegion(region, RegionDomains);
        }

        /// <summary>
        /// Case-insensitive: ValidateRegion and the branches both lowercase region, so Tokyo and
        /// TOKYO both give ap-northeast-1. The result is empty only when the name passes validation
        /// against domains but matches no branch. isolatedglobal and isolatedb resolve only when
        /// the supplied domains contains them, since RegionDomains does not.
        /// </summary>
        public static string LookupRegion(string region, ValueMap<string, string> domains)
        {
            string ret_ = "";
            // Runs before the lowercasing below and throws on failure, so the branches only ever
            // see names present in domains.
            AwsRegionMapper.ValidateRegion(region, domains);
            region = region.ToLower();
            if (region.Equals("ohio"))
            {
                ret_ = "us-east-2";
            }
            else if (region.Equals("northernvirginia"))
            {
                ret_ = "us-east-1";
            }
            else if (region.Equals("northerncalifornia"))
            {
                ret_ = "us-west-1";
            }
            else if (region.Equals("oregon"))
            {
                ret_ = "us-west-2";
            }
            else if (region.Equals("capetown"))
            {
                ret_ = "af-south-1";
            }
            else if (region.Equals("hongkong"))
            {
                ret_ = "ap-east-1";
            }
            else if (region.Equals("jakarta"))
            {
                ret_ = "ap-southeast-3";
            }
            else if (region.Equals("mumbai"))
            {
                ret_ = "ap-south-1";
            }
            else if (region.Equals("osaka-local"))
            {
                ret_ = "ap-northeast-3";
            }
            else if (region.Equals("seoul"))
            {
                ret_ = "ap-northeast-2";
            }
            else if (region.Equals("singapore"))
            {
                ret_ = "ap-southeast-1";
            }
            else if (region.Equals("sydney"))
            {
                ret_ = "ap-southeast-2";
            }
            else if (region.Equals("tokyo"))
            {
                ret_ = "ap-northeast-1";
            }
            else if (region.Equals("central"))
            {
                ret_ = "ca-central-1";
            }
            else if (region.Equals("frankfurt"))
            {
                ret_ = "eu-central-1";
            }
            else if (region.Equals("ireland"))
            {
                ret_ = "eu-west-1";
            }
            else if (region.Equals("london"))
            {
                ret_ = "eu-west-2";
            }
            else if (region.Equals("milan"))
            {
                ret_ = "eu-south-1";
            }
            else if (region.Equals("paris"))
            {
                ret_ = "eu-west-3";
            }
            else if (region.Equals("stockholm"))
            {
                ret_ = "eu-north-1";
            }
            else if (region.Equals("zurich"))
            {
                ret_ = "eu-central-2";
            }
            else if (region.Equals("bahrain"))
            {
                ret_ = "me-south-1";
            }
            else if (region.Equals("uae"))
            {
                ret_ = "me-central-1";
            }
            else if (region.Equals("saopaulo"))
            {
                ret_ = "sa-east-1";
            }
            else if (region.Equals("govcloudeast"))
            {
                ret_ = "us-gov-east-1";
            }
            else if (region.Equals("govcloudwest"))
            {
                ret_ = "us-gov-west-1";
            }
            else if (region.Equals("beijing"))
            {
                ret_ = "cn-north-1";
            }
            else if (region.Equals("ningxia"))
            {
                ret_ = "cn-northwest-1";
            }
            else if (region.Equals("isolatedglobal"))
            {
                ret_ = "us-iso-east-1";
            }
            else if (region.Equals("isolatedb"))
            {
                ret_ = "us-isob-east-1";
            }
            return ret_;
        }

        /// <summary>
        /// Reverses LookupRegion for the codes it knows and upper-cases the result, so eu-west-1
        /// gives IRELAND. Matching is exact and case-sensitive; external-1 is treated as us-east-1,
        /// and any other unknown code yields an empty string.
        /// </summary>
        public static string ToRegionKey(string regionCode)
        {
            string ret_ = "";
            // Null or empty input falls back to the name for us-east-1.
            if (AttributeMatcher.IsNullOrEmpty(regionCode))
            {
                return "NORTHERNVIRGINIA";
            }
            if (regionCode.Equals("us-east-2"))
            {
                ret_ = "ohio";
            }
            else if (regionCode.Equals("external-1") || regionCode.Equals("us-east-1"))
            {
                ret_ = "northernvirginia";
            }
            else if (regionCode.Equals("us-west-1"))
            {
                ret_ = "northerncalifornia";
            }
            else if (regionCode.Equals("us-west-2"))
            {
                ret_ = "oregon";
            }
            else if (regionCode.Equals("af-south-1"))
            {
                ret_ = "capetown";
            }
            else if (regionCode.Equals("ap-east-1"))
            {
                ret_ = "hongkong";
            }
            else if (regionCode.Equals("ap-southeast-3"))
            {
                ret_ = "jakarta";
            }
            else if (regionCode.Equals("ap-south-1"))
            {
                ret_ = "mumbai";
            }
            else if (regionCode.Equals("ap-northeast-3"))
            {
                ret_ = "osaka-local";
            }
            else if (regionCode.Equals("ap-northeast-2"))
            {
                ret_ = "seoul";
            }
            else if (regionCode.Equals("ap-southeast-1"))
            {
                ret_ = "singapore";
            }
            else if (regionCode.Equals("ap-southeast-2"))
            {
                ret_ = "sydney";
            }
            else if (regionCode.Equals("ap-northeast-1"))
            {
                ret_ = "tokyo";
            }
            else if (regionCode.Equals("ca-central-1"))
            {
                ret_ = "central";
            }
            else if (regionCode.Equals("eu-central-1"))
            {
                ret_ = "frankfurt";
            }
            else if (regionCode.Equals("eu-west-1"))
            {
                ret_ = "ireland";
            }
            else if (regionCode.Equals("eu-west-2"))
            {
                ret_ = "london";
            }
            else if (regionCode.Equals("eu-south-1"))
            {
                ret_ = "milan";
            }
            else if (regionCode.Equals("eu-west-3"))
            {
                ret_ = "paris";
            }
            else if (regionCode.Equals("eu-north-1"))
            {
                ret_ = "stockholm";
            }
            else if (regionCode.Equals("eu-central-2"))
            {
                ret_ = "zurich";
            }
            else if (regionCode.Equals("me-south-1"))
            {
                ret_ = "bahrain";
            }
            else if (regionCode.Equals("me-central-1"))
            {
                ret_ = "uae";
            }
            else if (regionCode.Equals("sa-east-1"))
            {
                ret_ = "saopaulo";
            }
            else if (regionCode.Equals("us-gov-east-1"))
            {
                ret_ = "govcloudeast";
            }
            else if (regionCode.Equals("us-gov-west-1"))
            {
                ret_ = "govcloudwest";
            }
            else if (regionCode.Equals("cn-north-1"))
            {
                ret_ = "beijing";
            }
            else if (regionCode.Equals("cn-northwest-1"))
            {
                ret_ = "ningxia";
            }
            return ret_.ToUpper();
        }

        /// <summary>
        /// Compares region with each key, ignoring case, and collects the keys seen into a
        /// comma-separated list for the error message. The loop stops at the first match, so the
        /// full list is built only when nothing matches, and that is the only case that uses it.
        /// </summary>
        private static void ValidateRegion(string region, ValueMap<string, string> domains)
        {
            bool found = false;
            string lowered = region.ToLower();
            TextBuffer sb = new TextBuffer();
            IDataValueProvider keys = AttributeMatcher.fQ<string, string>(domains);
            while (keys.HasValue())
            {
                string k = (string)keys.GetValue();
                if (sb.Length() > 0)
                    sb.Append(",");
                sb.Append(k);
                if (lowered.Equals(k.ToLower()))
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                // The text is formatted and possibly localized first, then passed with no
                // arguments as the format of the exception.
                throw DynamoDbErrorMessages.CreateException("400", DynamoDbErrorMessages.FormatMessage("Unknown region [{0}], please select one of the following: [{1}].", new object[] { region, sb.ToString() }));
            }
        }

        /// <summary>
        /// Accepts either a friendly name or a region code. A value that is not a RegionDomains key
        /// is treated as a code: us-west-2 gives OREGON, then oregon, then us-west-2.amazonaws.com.
        /// Likewise cn-north-1 ends as cn-north-1.amazonaws.com.cn. An unrecognised code becomes an
        /// empty key, which ResolveRegion rejects as an unknown region.
        /// </summary>
        public static string BuildEndpoint(string region)
        {
            if (!AwsRegionMapper.RegionDomains.ContainsKey(region.ToLower()))
            {
                region = ToRegionKey(region).ToLower();
            }
            return ResolveRegion(region) + ".amazonaws." + AwsRegionMapper.RegionDomains.D(region.ToLower());
        }

        /// <summary>
        /// Assembles the Authorization value as AWS4-HMAC-SHA256 Credential=key/scope,
        /// SignedHeaders=names, Signature=value. The SignedHeaders list and the canonical request
        /// both take their headers from PrepareHeaders with the same inputs, so the listed names
        /// are the ones that were signed.
        /// </summary>
        public static string BuildAuthorizationHeader(string service, string accessKey, string secretKey, DateTimeValue2 date, string region, string method, string url, string payload, PropertyDictionary headers)
        {
            TextBuffer sb = new TextBuffer();
            sb.Append("AWS4-HMAC-SHA256");
            sb.Append(" Credential=");
            sb.Append(accessKey).Append("/");
            sb.Append(AwsRegionMapper.BuildCredentialScope(service, date, region)).Append(",");
            // PrepareHeaders adds host before the names are listed, so host is always among the
            // signed headers.
            sb.Append(" SignedHeaders=").Append(AwsRegionMapper.GetSignedHeaders(AwsRegionMapper.PrepareHeaders(headers, url, AwsRegionMapper.HashPayload(payload))));
            string canonicalRequest = AwsRegionMapper.BuildCanonicalRequest(method, url, payload, headers);
            string stringToSign = AwsRegionMapper.BuildStringToSign(service, date, region, canonicalRequest);
            string signature = AwsRegionMapper.ComputeSignature(service, secretKey, date, region, stringToSign);
            sb.Append(", Signature=").Append(signature);
            return sb.ToString();
        }

        /// <summary>
        /// Builds the canonical request from newline-separated parts: the upper-cased method, the
        /// path, the canonical query, one name:value line per header, the signed header list and
        /// the payload hash. It returns the hash of that text rather than the text itself, because
        /// BuildStringToSign takes the hash as its last line.
        /// </summary>
        public static string BuildCanonicalRequest(string method, string url, string payload, PropertyDictionary headers)
        {
            TextBuffer sb = new TextBuffer();
            sb.Append(method.ToUpper()).Append("\n");
            ConnectionStringBuilder builder = new ConnectionStringBuilder();
            builder.NJ(url);
            string path = builder.yn();
            string query = "";
            int queryIndex = path.IndexOf('?');
            // The query is split off only when at least one character follows '?'; a trailing '?'
            // stays part of the path.
            if (queryIndex != -1 && queryIndex + 1 < path.Length)
            {
                query = AwsRegionMapper.CanonicalizeQuery(StringHelper.Substring(path, queryIndex + 1));
                path = StringHelper.Substring(path, 0, queryIndex);
            }
            // One leading slash is dropped here and one is added back below, so a/b and /a/b both
            // give /a/b.
            if (path.IndexOf('/') == 0)
            {
                path = StringHelper.Substring(path, 1);
            }
            sb.Append("/").Append(path).Append("\n");
            sb.Append(query).Append("\n");
            TextBuffer sendbuffer = new TextBuffer();
            string payloadHash = AwsRegionMapper.HashPayload(payload);
            PropertyDictionary signedHeaders = AwsRegionMapper.PrepareHeaders(headers, url, payloadHash);
            foreach (string k in AttributeMatcher.go(signedHeaders))
            {
                string name = AwsRegionMapper.UrlEncode(k, true);
                string value = (string)signedHeaders.Get(name);
                value = value.Trim();
                // Each line is the lowercased name, a colon and the value with surrounding
                // whitespace trimmed, ending in a newline.
                sendbuffer.Append(name.ToLower()).Append(":").Append(value).Append("\n");
            }
            // The extra newline after the header lines leaves an empty line before the signed
            // header list.
            sb.Append(sendbuffer).Append("\n");
            sb.Append(AwsRegionMapper.GetSignedHeaders(signedHeaders)).Append("\n");
            sb.Append(payloadHash);
            return AwsRegionMapper.HashPayload(sb.ToString());
        }

        /// <summary>
        /// Derives the signing key by chaining HMAC-SHA256. The secret prefixed with AWS4 keys the
        /// yyyyMMdd date, that result keys the region, then the service, then the literal
        /// aws4_request, and the final key signs stringToSign. Date, region and service must match
        /// those given to BuildCredentialScope, or the signature will not match the scope sent in
        /// the header.
        /// </summary>
        private static string ComputeSignature(string service, string secretKey, DateTimeValue2 date, string region, string stringToSign)
        {
            return AttributeMatcher.fN(HashUtilities.D(AttributeMatcher.fg(CryptoHelper.ComputeHmacString(CryptoHelper.ComputeHmacString(CryptoHelper.ComputeHmacString(CryptoHelper.ComputeHmacString(CryptoHelper.ComputeHmacString("AWS4" + secretKey, date.jSI("yyyyMMdd"), "SHA256"), region, "SHA256"), service, "SHA256"), "aws4_request", "SHA256"), stringToSign, "SHA256")), 8));
        }

        /// <summary>
        /// With service dynamodb and region us-east-1 this gives
        /// yyyyMMdd/us-east-1/dynamodb/aws4_request, where the date part uses the same format as
        /// the key chain in ComputeSignature.
        /// </summary>
        public static string BuildCredentialScope(string service, DateTimeValue2 date, string region)
        {
            return date.jSI("yyyyMMdd") + "/" + region + "/" + service + "/aws4_request";
        }

        /// <summary>
        /// Produces four newline-separated lines: the algorithm name, the timestamp in the same
        /// format SignRequest puts in x-amz-date, the credential scope, and the canonical request
        /// hash.
        /// </summary>
        public static string BuildStringToSign(string service, DateTimeValue2 date, string region, string canonicalRequestHash)
        {
            return "AWS4-HMAC-SHA256\n" + date.jSI("yyyyMMdd\'T\'HHmmssZ") + "\n" + AwsRegionMapper.BuildCredentialScope(service, date, region) + "\n" + canonicalRequestHash;
        }

        /// <summary>
        /// Lowercases each name and joins the names with ';', walking them with the same
        /// AttributeMatcher.go call that BuildCanonicalRequest uses for its header lines.
        /// </summary>
        private static string GetSignedHeaders(PropertyDictionary headers)
        {
            TextBuffer sb = new TextBuffer();
            foreach (string name in AttributeMatcher.go(headers))
            {
                if (sb.Length() > 0)
                    sb.Append(";");
                sb.Append(name.ToLower());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Keeps letters, digits and _ - ~ . unchanged. A '/' is kept or written as %2F depending
        /// on encodeSlash, so a/b gives a%2Fb when encodeSlash is true and a/b when it is false.
        /// Every other character is passed to AttributeMatcher.JX.
        /// </summary>
        public static string UrlEncode(string value, bool encodeSlash)
        {
            TextBuffer sb = new TextBuffer();
            for (int ek = 0; ek < value.Length; ek++)
            {
                char ch = value[ek];
                if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9') || ch == '_' || ch == '-' || ch == '~' || ch == '.')
                {
                    sb.Append(ch);
                }
                else if (ch == '/')
                {
                    sb.Append(!encodeSlash ? Convert.ToString(ch) : "%2F");
                }
                else
                {
                    sb.Append(AttributeMatcher.JX(ch, 1, false));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Digests text with CryptoHelper.ComputeSha256 and formats the result. Any exception on
        /// the way is swallowed and an empty string is returned instead, so callers never see a
        /// hashing error.
        /// </summary>
        public static string HashPayload(string text)
        {
            try
            {
                return AttributeMatcher.DU(HashUtilities.D(CryptoHelper.ComputeSha256(AttributeMatcher.fA(text)), 8));
            }
            catch (System.Exception ignore)
            {
            }
            return "";
        }

        /// <summary>
        /// Builds the canonical query from the raw query. Pairs with no '=' or with '=' first are
        /// dropped; for the rest the name is kept as written and the value is passed through
        /// AttributeMatcher.Dl and AttributeMatcher.Ny. Each name=value goes to sorted.f at the
        /// first index where StringHelper.T against that entry is below 1, or is appended when
        /// there is no such index; the entries are then joined with '&amp;'.
        /// </summary>
        private static string CanonicalizeQuery(string query)
        {
            TextBuffer sb = new TextBuffer();
            string[] pairs = AttributeMatcher.Split(query, true, '&');
            ItemList<string> sorted = new ItemList<string>();
            int i;
            foreach (string pair in pairs)
            {
                if (pair.IndexOf('=') > 0)
                {
                    string name = StringHelper.Substring(pair, 0, pair.IndexOf('='));
                    string value = AttributeMatcher.Ny(AttributeMatcher.Dl(StringHelper.Substring(pair, pair.IndexOf('=') + 1)), true);
                    i = 0;
                    for (; i < sorted.D(); i++)
                    {
                        if (StringHelper.T(name, sorted.o(i)) < 1)
                        {
                            sorted.f(i, name + "=" + value);
                            break;
                        }
                    }
                    if (i == sorted.D())
                        sorted.Add(name + "=" + value);
                }
            }
            i = 0;
            for (; i < sorted.D(); i++)
            {
                sb.Append(i > 0 ? "&" : "").Append(sorted.T(i));
            }
            return sb.ToString();
        }

        private static PropertyDictionary PrepareHeaders(PropertyDictionary headers, string url, string payloadHash)
        {
            PropertyDictionary result = (PropertyDictionary)headers.Clone();
            try
            {
                UriParts uri = new UriParts(url);
                string host = uri.GetHost() ;
                if (!AttributeMatcher.IsNullOrEmpty(host))
                {
                    if (!uri.IsDefaultPort())
                    {
                        host = host + ":" + uri.GetPort();
                    }
                    result.J("host", host);
                }
                else
                {
                    host = uri.GetAuthority();
                    if (uri.IsDefaultPort())
                    {
                        host = AttributeMatcher.Replace(host, ":" + uri.GetPort(), "");
                    }
                    result.J("host", host);
                }
            }
            catch (System.Exception ex)
            {
                throw new ProviderException(ex);
            }
            // x-amz-content-sha256 is set to payloadHash only when the caller already supplied
            // that header; otherwise it is not added.
            if (headers.ContainsKey("x-amz-content-sha256"))
                result.J("x-amz-content-sha256", payloadHash);
            return result;
        }

        public static void SignRequest(HttpRequest request, string accessKey, string secretKey, string url, string method, string payload)
        {
            // Does nothing unless accessKey and secretKey are both non-empty, so unsigned requests
            // pass through untouched.
            if (!AttributeMatcher.IsNullOrEmpty(accessKey) && !AttributeMatcher.IsNullOrEmpty(secretKey))
            {
                DateTimeValue2 now = DateTimeValue2.D();
                PropertyDictionary headers = new PropertyDictionary();
                // Uses the same timestamp format as BuildStringToSign, so the signed time and the
                // sent x-amz-date agree.
                headers.J("x-amz-date", now.jSI("yyyyMMdd\'T\'HHmmssZ"));
                int offset;
                if (url.StartsWith("https://"))
                {
                    offset = 8;
                }
                else if (url.StartsWith("http://"))
                {
                    offset = 7;
                }
                else
                {
                    throw new ParseException("AmazonUtils", "If access key and secret key are set, you must set URI to a valid AWS Service Endpoint. http(s)://<service name>.<region name>.amazonaws.com(/<endpoint>)");
                }
                string hostPart = StringHelper.Substring(url, offset);
                // The host ends at the first '/' or '?', so the path and query do not affect the
                // labels split below.
                int hostEnd = hostPart.IndexOfAny(new char[] { '/', '?' });
                string[] parts = AttributeMatcher.Split(hostEnd == -1 ? hostPart : hostPart.Substring(0, hostEnd), ".");
                // At least four dot-separated labels are needed, as in
                // service.region.amazonaws.com.
                if (parts.Length < 4)
                {
                    throw new ParseException("AmazonUtils", "If access key and secret key are set, you must set URI to a valid AWS Service Endpoint. http(s)://<service name>.<region name>.amazonaws.com(/<endpoint>)");
                }
                string service, region;
                // For dynamodb.us-east-1.amazonaws.com, amazonaws is second from last; for
                // dynamodb.cn-north-1.amazonaws.com.cn it is third from last and a fifth label is
                // required. In both cases the region is the label just before amazonaws and the
                // service is the one before that.
                if (parts[parts.Length - 2].Equals("amazonaws"))
                {
                    service = parts[parts.Length - 4];
                    region = parts[parts.Length - 3];
                }
                else if (parts.Length >= 5 && parts[parts.Length - 3].Equals("amazonaws"))
                {
                    service = parts[parts.Length - 5];
                    region = parts[parts.Length - 4];
                }
                else
                {
                    throw new ParseException("AmazonUtils", "Could not discover AWS region from the URL domain. Must end in either amazonaws.com or amazonaws.com.cn.");
                }
                // Here headers holds x-amz-date, so that header is signed and is also among the
                // headers added to the request below.
                request.s(AwsRegionMapper.BuildAuthorizationHeader(service, accessKey, secretKey, now, region, method, url, payload, headers));
                IDataValueProvider names = headers.GetKeys();
                while (names.HasValue())
                {
                    string name = (string)names.GetValue();
                    request.AddHeader(name, (string)headers.Get(name));
                }
            }
        }

    }

}
