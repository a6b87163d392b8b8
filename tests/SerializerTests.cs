/*
 * Checks JsonSerializer's JSON form and its type table, IpcConst's version match and the
 * Response that ApiException carries across the channel.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Unity.Licensing.Ipc;
using Unity.Licensing.Ipc.Messages;
using Xunit;

namespace IpcMessaging.Tests {
    /// <summary>
    /// Checks JsonSerializer alone and together with the framing pair. A default serializer writes
    /// camelCase JSON without null properties and picks the type to read from the messageType
    /// field, refusing unknown names or a missing field; a name added by RegisterMessageType stops
    /// being read once Version is set to 1.1. IpcConst matches protocol versions as exact strings,
    /// and an ApiException's ErrorResponse comes back as a plain Response after a full round trip.
    /// </summary>
    public class SerializerTests {
        [Fact]
        public void SerializeWritesCamelCaseAndLeavesOutNulls() {
            var message = new HandshakeRequest {
                MessageType = HandshakeRequest.RequestMessageType,
                ProtocolVersion = IpcConst.ProtocolVersion,
            };

            var json = Encoding.UTF8.GetString(new JsonSerializer().Serialize(message));

            // ProtocolVersion is "1.2", and fields left null on the request are not written.
            Assert.Equal("{\"protocolVersion\":\"1.2\",\"messageType\":\"HandshakeRequest\"}", json);
        }

        /// <summary>
        /// ApiErrorResponse has no type of its own and is read as the base Response.
        /// </summary>
        [Theory]
        [InlineData("HandshakeRequest", typeof(HandshakeRequest))]
        [InlineData("ApiErrorResponse", typeof(Response))]
        [InlineData("HandshakeResponse", typeof(HandshakeResponse))]
        [InlineData("EntitlementsRequest", typeof(EntitlementsRequest))]
        [InlineData("EntitlementsResponse", typeof(EntitlementsResponse))]
        [InlineData("AccessTokenRequest", typeof(AccessTokenRequest))]
        [InlineData("UpdateLicenseRequest", typeof(UpdateLicenseRequest))]
        public void DeserializeReadsTheSliceAsTheTypeOfItsMessageType(string messageType, Type expected) {
            // Every listed type must accept the extra responseCode field without failing.
            var json = $"{{\"messageType\":\"{messageType}\",\"responseCode\":7}}";
            // The brackets pad the JSON so that offset 2 and count json.Length prove only the
            // slice is parsed; the JSON is ASCII, so its char length equals its byte length.
            var bytes = Encoding.UTF8.GetBytes("[[" + json + "]]");

            var message = (Message)new JsonSerializer().Deserialize(bytes, 2, json.Length);

            Assert.IsType(expected, message);
            Assert.Equal(messageType, message.MessageType);
        }

        /// <summary>
        /// These two types are absent from the default table, so a serializer must register them,
        /// as the example program does.
        /// </summary>
        [Theory]
        [InlineData("ReturnLicenseRequest")]
        [InlineData("UpdateLicenseResponse")]
        public void DeserializeRefusesTypesOutsideTheTable(string messageType) {
            var bytes = Encoding.UTF8.GetBytes($"{{\"messageType\":\"{messageType}\"}}");

            Assert.Throws<InvalidOperationException>(() => new JsonSerializer().Deserialize(bytes, 0, bytes.Length));
        }

        [Fact]
        public void DeserializeRefusesAMessageWithoutMessageType() {
            var bytes = Encoding.UTF8.GetBytes("{\"protocolVersion\":\"1.2\"}");

            Assert.Throws<InvalidOperationException>(() => new JsonSerializer().Deserialize(bytes, 0, bytes.Length));
        }

        [Fact]
        public void RegisteredTypeIsReadUntilVersionIsSet() {
            var serializer = new JsonSerializer();
            serializer.RegisterMessageType<ReturnLicenseRequest>(ReturnLicenseRequest.RequestMessageType);
            var bytes = serializer.Serialize(new ReturnLicenseRequest {
                MessageType = ReturnLicenseRequest.RequestMessageType,
                AccessToken = "token",
            });

            var message = serializer.Deserialize(bytes, 0, bytes.Length);
            Assert.Equal("token", Assert.IsType<ReturnLicenseRequest>(message).AccessToken);

            // With the same bytes, the registered type is no longer read once Version is set.
            serializer.Version = "1.1";
            Assert.Throws<InvalidOperationException>(() => serializer.Deserialize(bytes, 0, bytes.Length));
        }

        /// <summary>
        /// The version is compared as a whole string, so "1.1.0" is refused while "1.1" is
        /// accepted.
        /// </summary>
        [Theory]
        [InlineData("1.0", true)]
        [InlineData("1.1", true)]
        [InlineData("1.2", true)]
        [InlineData("1.1.0", false)]
        public void ProtocolVersionMustMatchExactly(string version, bool supported) {
            Assert.Equal(supported, IpcConst.IsProtocolVersionSupported(version));
        }

        [Fact]
        public void ApiExceptionCrossesTheChannelAsAResponse() {
            var exception = new ApiException(503, "unavailable", new IOException());
            // The status text becomes the exception message and is also carried in ErrorResponse.
            Assert.Equal("unavailable", exception.Message);

            var serializer = new JsonSerializer();
            var stream = new MemoryStream();
            new IpcMessageWriter(stream).WriteMessage(serializer.Serialize(exception.ErrorResponse));
            stream.Position = 0;
            // Single checks that the writer produced exactly one frame.
            var bytes = new IpcMessageReader(stream).GetMessages().Single();

            var response = Assert.IsType<Response>(serializer.Deserialize(bytes, 0, bytes.Length));
            Assert.Equal(ApiException.MessageType, response.MessageType);
            Assert.Equal(503, response.ResponseCode);
            Assert.Equal("unavailable", response.ResponseStatus);
        }
    }
}
