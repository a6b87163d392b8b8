/*
 * Frames outgoing messages by appending the single delimiter byte, then writes them to the stream
 * and flushes after each. The byte-array overloads validate and copy the chosen slice through
 * GetMessageBytes. The string overloads encode the text plus the delimiter in one UTF-8 pass, and
 * the sync and async variants share the same framing.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Unity.Licensing.Ipc {
    public class IpcMessageWriter : IDisposable {
        private readonly Stream m_Stream;

        public char MessageDelimiter { get; } = IpcConst.MessageDelimiter;

        public Encoding ByteEncoding { get; } = IpcConst.ByteEncoding;

        public IpcMessageWriter(Stream stream, bool disposeStream = false) {
            DisposeStream = disposeStream;
            m_Stream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        public bool DisposeStream { get; }

        public void WriteMessage(byte[] bytes, int offset = 0, int? count = null) {
            var message = GetMessageBytes(bytes, offset, count);

            m_Stream.Write(message, 0, message.Length);
            // Flushing per message keeps a framed message from waiting in a stream buffer while
            // the reader blocks on it.
            m_Stream.Flush();
        }

        public async Task WriteMessageAsync(byte[] bytes, int offset = 0, int? count = null) {
            var message = GetMessageBytes(bytes, offset, count);

            await m_Stream.WriteAsync(message, 0, message.Length);
            await m_Stream.FlushAsync();
        }

        /// <summary>
        /// Builds a new array one byte longer than the slice and puts the delimiter in the last
        /// byte. Example: 10 bytes, offset 4 and count null give byteCount 6 and a 7-byte message.
        /// Because offset must be below bytes.Length, an empty array always throws.
        /// </summary>
        private byte[] GetMessageBytes(byte[] bytes, int offset, int? count) {
            if (bytes == null) {
                throw new ArgumentNullException(nameof(bytes));
            }

            if (offset < 0 || offset >= bytes.Length) {
                throw new ArgumentOutOfRangeException(
                    nameof(offset),
                    offset,
                    $"{nameof(offset)} parameter must be between zero and the size of the {nameof(bytes)} parameter");
            }

            // A null count means the slice runs to the end of the array, and an explicit count may
            // not run past that end.
            var byteCount = count ?? bytes.Length - offset;
            if (byteCount < 0 || offset + byteCount > bytes.Length) {
                throw new ArgumentOutOfRangeException(
                    nameof(count),
                    byteCount,
                    $"{nameof(count)} parameter must be between zero and the remaining size of the {nameof(bytes)} parameter");
            }

            var message = new byte[byteCount + 1];
            Array.Copy(bytes, offset, message, 0, byteCount);
            message[byteCount] = (byte)MessageDelimiter;
            return message;
        }

        public void WriteMessage(string message) {
            if (string.IsNullOrEmpty(message)) {
                throw new ArgumentNullException(nameof(message));
            }

            // The delimiter char is appended before encoding, and UTF-8 turns it into the same
            // single byte the reader splits on.
            var messageBytes = ByteEncoding.GetBytes(message + MessageDelimiter);
            m_Stream.Write(messageBytes, 0, messageBytes.Length);
            m_Stream.Flush();
        }

        public async Task WriteMessageAsync(string message) {
            if (string.IsNullOrEmpty(message)) {
                throw new ArgumentNullException(nameof(message));
            }

            var messageBytes = ByteEncoding.GetBytes(message + MessageDelimiter);
            await m_Stream.WriteAsync(messageBytes, 0, messageBytes.Length);
            await m_Stream.FlushAsync();
        }

        public void Dispose() {
            if (DisposeStream) {
                m_Stream.Dispose();
            }
            GC.SuppressFinalize(this);
        }
    }
}
