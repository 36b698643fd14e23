/*
 * Requests temporary credentials from the AWS STS GetSessionToken action with the same steps as
 * AwsAssumeRole: error XPaths, region, query URL, date header, a signature from AccessKey and
 * SecretKey, then an ErrorHandler over the GetSessionToken Credentials element. No role, session
 * name or security-token header is sent.
 */
using System;
namespace SharePointConnector
{
    internal class AwsGetSessionToken: ICommand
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
            if (AttributeMatcher.IsNullOrEmpty(AwsRegionMapper.ToRegionKey(a.GetInput("Region")))) {
                text = AwsRegionMapper.ResolveRegion(a.GetInput("Region"));
            } else {
                text = a.GetInput("Region");
            }
            // With Duration empty and no MFA values, the query is
            // Action=GetSessionToken&DurationSeconds=3600&Version=2011-06-15. With Duration 900,
            // the DurationSeconds value is DS of 900. SerialNumber and TokenCode appear only when
            // MfaSerial and MfaToken are non-empty.
            string text2 = "https://sts." + AwsRegionMapper.BuildEndpoint(text) + "/?Action=GetSessionToken&DurationSeconds=" + ((!AttributeMatcher.IsNullOrEmpty(a.GetInput("Duration"))) ? AttributeMatcher.DS(a.GetInput("Duration")) : "3600") + ((!AttributeMatcher.IsNullOrEmpty(a.GetInput("MfaSerial"))) ? ("&SerialNumber=" + AttributeMatcher.Ny(a.GetInput("MfaSerial"), true)) : "") + ((!AttributeMatcher.IsNullOrEmpty(a.GetInput("MfaToken"))) ? ("&TokenCode=" + AttributeMatcher.Ny(a.GetInput("MfaToken"), true)) : "") + "&Version=2011-06-15";
            DateTimeValue2 date = DateTimeValue2.D();
            request.AddHeader("x-amz-date", date.jSI("yyyyMMdd'T'HHmmssZ"));
            string text3 = AwsRegionMapper.BuildAuthorizationHeader("sts", a.GetInput("AccessKey"), a.GetInput("SecretKey"), date, text, "GET", text2, "", request.GetHeaders());
            request.s(text3);
            request.SetUrl(text2);
            string response = new HttpResponseReader().D(call, "GET");
            ErrorHandler mapper = new ErrorHandler(a);
            mapper.w(false);
            mapper.G(false);
            mapper.D(new PropertyDictionary(), "/GetSessionTokenResponse/GetSessionTokenResult/Credentials", true);
            mapper.o(response);
            mapper.D();
        }
    }
}
