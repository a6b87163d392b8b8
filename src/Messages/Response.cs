/*
 * The base response, which adds a numeric result code and a status text.
 */
namespace Unity.Licensing.Ipc.Messages {
    public class Response : Message {
        public int ResponseCode { get; set; }
        public string ResponseStatus { get; set; }
    }
}
