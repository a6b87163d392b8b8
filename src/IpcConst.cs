/*
 * Holds the framing constants shared by reader, writer and serializer: the current protocol
 * version, the set of accepted versions, the delimiter and the UTF-8 encoding.
 */
using System.Collections.Generic;
using System.Text;

namespace Unity.Licensing.Ipc {
    public class IpcConst {
        public const string ProtocolVersion = "1.2";
        public const char MessageDelimiter = '\x000C';

        private static readonly HashSet<string> s_SupportedVersions = new() {
            "1.0",
            "1.1",
            ProtocolVersion,
        };

        public static IEnumerable<string> SupportedVersions => s_SupportedVersions;

        /// <summary>
        /// This is an exact, case-sensitive match: "1.1" passes, but "1.1.0" fails.
        /// </summary>
        public static bool IsProtocolVersionSupported(string version)
            => s_SupportedVersions.Contains(version);

        public static readonly Encoding ByteEncoding = Encoding.UTF8;
    }
}
