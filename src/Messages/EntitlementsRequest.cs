/*
 * A request that names entitlements by string, and JsonSerializer maps its type name to this
 * class.
 */
using System.Collections.Generic;

namespace Unity.Licensing.Ipc.Messages {
    public class EntitlementsRequest : Message {
        public const string RequestMessageType = "EntitlementsRequest";

        public IEnumerable<string> Entitlements { get; set; }
    }
}
