/*
 * A request that updates a license using an access token, OrgId and ProjectId, and a response with
 * no fields of its own. Only the request is in JsonSerializer's default type table.
 */
namespace Unity.Licensing.Ipc.Messages {
    public class UpdateLicenseRequest : Message {
        public const string RequestMessageType = "UpdateLicenseRequest";
        public string AccessToken { get; set; }
        public string OrgId { get; set; }
        public string ProjectId { get; set; }
    }
    public class UpdateLicenseResponse : Response {
        public const string ResponseMessageType = "UpdateLicenseResponse";
    }
}
