/*
 * The base of every message, whose serialized messageType drives the type lookup when a message is
 * read.
 */
namespace Unity.Licensing.Ipc.Messages {
    public abstract class Message {
        public string MessageType { get; set; }
    }
}
