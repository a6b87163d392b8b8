/*
 * Turns message objects into UTF-8 JSON and back, picking the target type from the JSON's
 * messageType field. Serialize writes camelCase names and omits nulls, so a message's MessageType
 * property appears as messageType, which is the key Deserialize looks up. The type table is
 * rebuilt whenever Version is set, and RegisterMessageType adds entries to it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Unity.Licensing.Ipc.Messages;

namespace Unity.Licensing.Ipc {
    public class JsonSerializer : ISerializer {
        private string m_Version;

        private static readonly JsonSerializerSettings k_JsonSettings = new() {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
        };

        public Encoding Encoding { get; set; }

        public string Version {
            get => m_Version;
            set {
                m_Version = value;
                InitializeVersion();
            }
        }

        private IDictionary<string, Type> m_MessageTypeMap = new Dictionary<string, Type>();

        public JsonSerializer() {
            Version = IpcConst.ProtocolVersion;
            Encoding = IpcConst.ByteEncoding;
        }

        /// <summary>
        /// Replaces the table with the default entries whatever Version holds, so types added
        /// through RegisterMessageType before a Version change are lost. The ReturnLicense messages
        /// and UpdateLicenseResponse are not in the table and must be registered before they can be
        /// read.
        /// </summary>
        private void InitializeVersion() {
            m_MessageTypeMap = new Dictionary<string, Type> {
                [HandshakeRequest.RequestMessageType] = typeof(HandshakeRequest),
                [ApiException.MessageType] = typeof(Response),
                [HandshakeResponse.ResponseMessageType] = typeof(HandshakeResponse),
                [EntitlementsRequest.RequestMessageType] = typeof(EntitlementsRequest),
                [EntitlementsResponse.ResponseMessageType] = typeof(EntitlementsResponse),
                [AccessTokenRequest.RequestMessageType] = typeof(AccessTokenRequest),
                [UpdateLicenseRequest.RequestMessageType] = typeof(UpdateLicenseRequest),
            };
        }

        public void RegisterMessageType<T>(string messageTypeName) {
            m_MessageTypeMap[messageTypeName] = typeof(T);
        }

        /// <summary>
        /// This does not set MessageType, so callers must fill it in; otherwise Deserialize on the
        /// other side cannot pick a type.
        /// </summary>
        public byte[] Serialize<T>(T obj) {
            var str = JsonConvert.SerializeObject(obj, k_JsonSettings);
            return Encoding.GetBytes(str);
        }

        public object Deserialize(byte[] bytes, int index, int length) {
            var json = JObject.Parse(Encoding.GetString(bytes, index, length));
            var messageType = json.GetValue("messageType")?.Value<string>();
            if (messageType != null && m_MessageTypeMap.TryGetValue(messageType, out var type)) {
                return json.ToObject(type);
            }

            throw new InvalidOperationException($"Unsupported messageType: {messageType} in version {Version}");
        }
    }
}
