/*
 * A response that returns entitlements as a read-only string-to-string map, along with the
 * inherited code and status fields.
 */
using System.Collections.Generic;

namespace Unity.Licensing.Ipc.Messages {
    public class EntitlementsResponse : Response {
        public const string ResponseMessageType = "EntitlementsResponse";

        public IReadOnlyDictionary<string, string> Entitlements { get; set; }
    }
}
