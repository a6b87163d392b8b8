/*
 * A request and response for returning a license by access token, and neither is in
 * JsonSerializer's default type table.
 */
namespace Unity.Licensing.Ipc.Messages {
    public class ReturnLicenseRequest : Message {
        public const string RequestMessageType = "ReturnLicenseRequest";
        public string AccessToken { get; set; }
    }
    public class ReturnLicenseResponse : Response {
        public const string ResponseMessageType = "ReturnLicenseResponse";
    }
}
