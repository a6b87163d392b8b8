/*
 * Splits a byte stream into delimiter-separated messages, reading lazily in 128-byte chunks until
 * the peer closes the stream. Partial messages build up in a MemoryStream that is rewound, not
 * cleared, after each message. Its Position marks where the current message ends, so stale bytes
 * beyond it are ignored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net;

namespace Unity.Licensing.Ipc {
    public class IpcMessageReader : IDisposable {
        private static readonly ILog k_Log = LogManager.GetLogger(typeof(IpcMessageReader));
        private readonly Stream m_Stream;
        private bool m_IsReading;

        public IpcMessageReader(Stream stream, bool disposeStream = false) {
            DisposeStream = disposeStream;
            m_Stream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        public bool DisposeStream { get; }

        /// <summary>
        /// Returns a lazily-evaluated sequence of byte arrays read from the stream. One byte
        /// array per message read.
        /// </summary>
        public IEnumerable<byte[]> GetMessages() {
            // The body is an iterator, so this guard runs on the first MoveNext, not on the call
            // itself. A second enumeration throws, since the stream can be consumed only once.
            if (m_IsReading) {
                throw new InvalidOperationException("Cannot call GetMessages more than once.");
            }

            m_IsReading = true;

            using var memory = new MemoryStream();
            var buffer = new byte[128];

            // Loop reading from the stream, stopping when the client disconnects.
            while (true) {
                var receivedMessageLength = m_Stream.Read(buffer, 0, buffer.Length);
                k_Log.DebugFormat("{0} bytes read from client", receivedMessageLength);
                // A zero-length read means end of stream, and any bytes after the last delimiter
                // are dropped, not yielded.
                if (receivedMessageLength == 0) {
                    k_Log.Info("Detected client disconnect");
                    yield break;
                }

                var startOffset = 0;

                // Look for IPC messages in the just-read bytes. There could be more than one message per buffer or
                // multiple buffers per message.
                for (var i = 0; i < receivedMessageLength; i++) {
                    // Comparing raw bytes works because the delimiter is below 0x80, and UTF-8
                    // never uses such bytes inside a multi-byte character.
                    if (buffer[i] != IpcConst.MessageDelimiter) {
                        continue;
                    }

                    // Append the bytes in the buffer up to, but not including, the message delimiter.
                    if (startOffset < i) {
                        memory.Write(buffer, startOffset, i - startOffset);
                    }

                    // We've found an IPC message. Return it.
                    var length = (int)memory.Position;
                    // Each message gets its own copy, so callers may keep it after the
                    // MemoryStream is reused, and two adjacent delimiters yield an empty array.
                    // Example: a read of "ab<delim>cd<delim>e" yields "ab" and "cd" and keeps "e"
                    // for the next read.
                    var bytes = new byte[length];
                    Array.Copy(memory.GetBuffer(), bytes, length);

                    yield return bytes;

                    // Reset the MemoryStream to the beginning.
                    memory.Seek(0, SeekOrigin.Begin);

                    // Set the next batch of bytes from the buffer to be appended to the MemoryStream.
                    startOffset = i + 1;
                }

                // Write any remaining bytes from the buffer into the MemoryStream.
                if (startOffset < receivedMessageLength) {
                    memory.Write(buffer, startOffset, receivedMessageLength - startOffset);
                }
            }
        }

        public void Dispose() {
            if (DisposeStream) {
                m_Stream.Dispose();
            }
        }
    }
}
