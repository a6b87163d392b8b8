/*
 * The opening request, which carries the client's protocol version string and a user agent.
 */
namespace Unity.Licensing.Ipc.Messages {
    public class HandshakeRequest : Message {
        public const string RequestMessageType = "HandshakeRequest";

        public string ProtocolVersion { get; set; }

        public string UserAgent { get; set; }
    }
}
