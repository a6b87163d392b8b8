/*
 * A request that carries an access token value and its expiration as a number.
 */
namespace Unity.Licensing.Ipc.Messages {
    public class AccessTokenRequest : Message {
        public const string RequestMessageType = "AccessTokenRequest";

        public string Value { get; set; }

        public double Expiration { get; set; }
    }
}
