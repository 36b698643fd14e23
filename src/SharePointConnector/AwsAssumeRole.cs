/*
 * Obtains temporary credentials from the AWS STS AssumeRole action with a signed GET request and
 * maps the XML reply to output. Execute reads every value from the context inputs and attaches the
 * Amazon error XPaths to the request. It then settles the region, builds the query URL and adds
 * the x-amz-date header. It signs over the request headers with AccessKey and SecretKey, sends the
 * request and hands the reply to an ErrorHandler set up with the Credentials element path.
 */
using System;
namespace SharePointConnector
{
    internal class AwsAssumeRole: ICommand
    {
        public string GetDescription() {
            return "";
        }
        public void Execute(ConnectionContext a) {
            HttpRequest request = new HttpRequest(a.GetInput(), DataTypeConverter.GetLogger(a));
            HttpCall call = new HttpCall(request);
            JsonNodeBuilder settings = a.CreateInput();
            AttributeMatcher.JT(settings, AmazonErrorPaths.ErrorMessageXPaths, AmazonErrorPaths.ErrorCodeXPaths);
            request.AddErrorPaths(settings);
            string text;
            // When ToRegionKey yields nothing for Region, ResolveRegion supplies the region
            // instead; the result feeds both the endpoint host and the signature.
            if (AttributeMatcher.IsNullOrEmpty(AwsRegionMapper.ToRegionKey(a.GetInput("Region")))) {
                text = AwsRegionMapper.ResolveRegion(a.GetInput("Region"));
            } else {
                text = a.GetInput("Region");
            }
            string text2 = a.GetInput("AwsExternalId");
            // A non-empty _role_session_name goes through Ny; otherwise Coalesce is also given a
            // fixed prefix joined to AttributeMatcher.K() as the alternative name.
            string text3 = AttributeMatcher.Coalesce((!AttributeMatcher.IsNullOrEmpty(a.GetInput("_role_session_name"))) ? AttributeMatcher.Ny(a.GetInput("_role_session_name"), true) : a.GetInput("_role_session_name"), AttributeMatcher.Ny("EvdeFen_" + AttributeMatcher.K(), true));
            // Parameters are appended in alphabetical order. With Duration, AwsExternalId,
            // MfaSerial and MfaToken all empty, the query is
            // Action=AssumeRole&DurationSeconds=3600&RoleArn=...&RoleSessionName=...&Version=2011-06-15.
            string text4 = "https://sts." + AwsRegionMapper.BuildEndpoint(text) + "/?Action=AssumeRole&DurationSeconds=" + ((!AttributeMatcher.IsNullOrEmpty(a.GetInput("Duration"))) ? AttributeMatcher.DS(a.GetInput("Duration")) : "3600") + ((!AttributeMatcher.IsNullOrEmpty(text2)) ? ("&ExternalId=" + AttributeMatcher.Ny(text2, true)) : "") + "&RoleArn=" + AttributeMatcher.Ny(a.GetInput("RoleArn"), true) + "&RoleSessionName=" + text3 + ((!AttributeMatcher.IsNullOrEmpty(a.GetInput("MfaSerial"))) ? ("&SerialNumber=" + AttributeMatcher.Ny(a.GetInput("MfaSerial"), true)) : "") + ((!AttributeMatcher.IsNullOrEmpty(a.GetInput("MfaToken"))) ? ("&TokenCode=" + AttributeMatcher.Ny(a.GetInput("MfaToken"), true)) : "") + "&Version=2011-06-15";
            DateTimeValue2 date = DateTimeValue2.D();
            request.AddHeader("x-amz-date", date.jSI("yyyyMMdd'T'HHmmssZ"));
            // The date header is added before this call because the signer receives
            // request.GetHeaders() together with the same date value.
            string text5 = AwsRegionMapper.BuildAuthorizationHeader("sts", a.GetInput("AccessKey"), a.GetInput("SecretKey"), date, text, "GET", text4, "", request.GetHeaders());
            request.s(text5);
            request.SetUrl(text4);
            if (!AttributeMatcher.IsNullOrEmpty(a.GetInput("SecurityToken"))) {
                request.AddHeader("x-amz-security-token", a.GetInput("SecurityToken"));
            }
            string response = new HttpResponseReader().D(call, "GET");
            ErrorHandler mapper = new ErrorHandler(a);
            mapper.w(false);
            mapper.G(false);
            mapper.D(new PropertyDictionary(), "/AssumeRoleResponse/AssumeRoleResult/Credentials", true);
            mapper.o(response);
            mapper.D();
        }
    }
}
