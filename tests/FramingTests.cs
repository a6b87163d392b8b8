/*
 * Checks that IpcMessageWriter frames and flushes each message and that IpcMessageReader splits a
 * stream back into the same messages, with the errors and the disposal rules both rest on.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Unity.Licensing.Ipc;
using Xunit;

namespace IpcMessaging.Tests {
    /// <summary>
    /// Drives the framing pair over MemoryStreams: IpcMessageWriter ends each message with a form
    /// feed and flushes once per write, and IpcMessageReader yields the bytes between form feeds. A
    /// refused write leaves the stream empty, a reader can be enumerated only once, and either type
    /// closes its stream on Dispose only when asked.
    /// </summary>
    public class FramingTests {
        /// <summary>
        /// Overrides Flush to count calls, so the test can see that each write flushes exactly
        /// once.
        /// </summary>
        private class FlushCountingStream : MemoryStream {
            public int Flushes { get; private set; }

            public override void Flush() => Flushes++;
        }

        [Fact]
        public async Task WriterFramesSlicesAndStringsAndFlushesEach() {
            var stream = new FlushCountingStream();
            var writer = new IpcMessageWriter(stream);
            var bytes = Encoding.UTF8.GetBytes("abcdef");

            // Offset 2 with count 3 of "abcdef" writes "cde"; with no count the next call writes
            // from offset 4 to the end, "ef".
            writer.WriteMessage(bytes, 2, 3);
            await writer.WriteMessageAsync(bytes, 4);
            // "é" is two UTF-8 bytes and decodes back intact, so strings are framed as UTF-8.
            writer.WriteMessage("é");
            await writer.WriteMessageAsync("x");

            Assert.Equal("cde\fef\fé\fx\f", Encoding.UTF8.GetString(stream.ToArray()));
            Assert.Equal(4, stream.Flushes);
        }

        /// <summary>
        /// Null bytes give ArgumentNullException; an offset must lie inside the array, so offset 0
        /// of an empty array and offset 3 of three bytes fail, and offset 1 with count 3 runs one
        /// byte past the end.
        /// </summary>
        [Theory]
        [InlineData(null, 0, null, typeof(ArgumentNullException))]
        [InlineData("", 0, null, typeof(ArgumentOutOfRangeException))]
        [InlineData("abc", -1, null, typeof(ArgumentOutOfRangeException))]
        [InlineData("abc", 3, null, typeof(ArgumentOutOfRangeException))]
        [InlineData("abc", 1, 3, typeof(ArgumentOutOfRangeException))]
        public async Task WriterRefusesBadSlices(string text, int offset, int? count, Type error) {
            var stream = new MemoryStream();
            var writer = new IpcMessageWriter(stream);
            var bytes = text == null ? null : Encoding.UTF8.GetBytes(text);

            Assert.Throws(error, () => writer.WriteMessage(bytes, offset, count));
            await Assert.ThrowsAsync(error, () => writer.WriteMessageAsync(bytes, offset, count));
            Assert.Equal(0, stream.Length);
        }

        /// <summary>
        /// Unlike an empty byte array, an empty string is refused with ArgumentNullException, the
        /// same as null.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("")]
        public async Task WriterRefusesEmptyStrings(string message) {
            var writer = new IpcMessageWriter(new MemoryStream());

            Assert.Throws<ArgumentNullException>(() => writer.WriteMessage(message));
            await Assert.ThrowsAsync<ArgumentNullException>(() => writer.WriteMessageAsync(message));
        }

        [Fact]
        public void ReaderReturnsWrittenMessagesLongerThanAChunk() {
            var stream = new MemoryStream();
            var writer = new IpcMessageWriter(stream);
            // A 300-byte message must come back whole and still be followed by the next one.
            var longMessage = new string('x', 300);
            writer.WriteMessage(longMessage);
            writer.WriteMessage("short");
            // Rewinds the stream; otherwise the reader would start at the end and yield nothing.
            stream.Position = 0;

            var messages = new IpcMessageReader(stream).GetMessages().Select(Encoding.UTF8.GetString);

            Assert.Equal(new[] { longMessage, "short" }, messages);
        }

        /// <summary>
        /// Every form feed ends a message, so two in a row yield an empty one, and bytes after the
        /// last form feed, such as "tail", are never returned.
        /// </summary>
        [Theory]
        [InlineData("abc\fd\f", "abc|d")]
        [InlineData("a\f\fb\f", "a||b")]
        [InlineData("a\ftail", "a")]
        public void ReaderSplitsOnEachDelimiterAndDropsTheTail(string input, string expected) {
            var reader = new IpcMessageReader(new MemoryStream(Encoding.UTF8.GetBytes(input)));

            var messages = reader.GetMessages().Select(Encoding.UTF8.GetString);

            Assert.Equal(expected.Split('|'), messages);
        }

        [Fact]
        public void ReaderRefusesASecondEnumeration() {
            var reader = new IpcMessageReader(new MemoryStream());
            // ToList runs the enumeration to its end; a second call on the same reader is refused
            // even though the stream held nothing.
            reader.GetMessages().ToList();

            Assert.Throws<InvalidOperationException>(() => reader.GetMessages().ToList());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DisposeClosesTheStreamOnlyWhenAsked(bool disposeStream) {
            var readerStream = new MemoryStream();
            var writerStream = new MemoryStream();

            new IpcMessageReader(readerStream, disposeStream).Dispose();
            new IpcMessageWriter(writerStream, disposeStream).Dispose();

            // A disposed MemoryStream reports CanRead as false, which shows whether Dispose closed
            // it.
            Assert.Equal(!disposeStream, readerStream.CanRead);
            Assert.Equal(!disposeStream, writerStream.CanRead);
        }
    }
}
