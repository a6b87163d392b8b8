/*
 * The handshake reply, with a protocol version, a session id and a string context map, besides the
 * inherited code and status.
 */
using System.Collections.Generic;

namespace Unity.Licensing.Ipc.Messages {
    public class HandshakeResponse : Response {
        public const string ResponseMessageType = "HandshakeResponse";

        public string ProtocolVersion { get; set; }

        public string SessionId { get; set; }

        public IReadOnlyDictionary<string, string> Context { get; set; }
    }
}
