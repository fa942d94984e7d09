/*
 * Drives the Toolkit wrapper through its create, connect, move and read calls against the
 * configuration XML in Configuration. Each test creates an instance from that XML, then connects
 * and either queries properties or walks the data items. Errors from every call go to the one
 * ErrorCallback built in the constructor, which appends "code: text" to errors. The first test
 * asserts that errors stays empty, and the last checks its single entry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using VideoOS.Toolkit.NetCore;
using Xunit;

namespace Telvonex.Tests.SmallLibraries
{
    /// <summary>
    /// The toolkit over the native stand-in (stubs/VideoOS.Toolkit.PInvoke), whose source items come
    /// from the configuration XML.
    /// </summary>
    public class ToolkitTests
    {
        /// <summary>
        /// The top-level properties answer ConnectWithProperties, and the items are ordered by
        /// begin time in ms; the item at 3000 holds two child items that are read back through
        /// GetVector.
        /// </summary>
        private const string Configuration =
            "<toolkit><property name=\"device\" value=\"camera 1\"/><property name=\"site\" value=\"north\"/>" +
            "<item begin=\"1000\" end=\"1040\" type=\"1\"><body>one</body></item>" +
            "<item begin=\"2000\" end=\"2040\" type=\"1\"><property name=\"codec\" value=\"H264\"/><body>frame two</body></item>" +
            "<item begin=\"3000\" end=\"3000\" type=\"5\"><item begin=\"3000\" end=\"3040\"><body>a</body></item><item begin=\"3040\" end=\"3080\"><body>b</body></item></item>" +
            "</toolkit>";

        private readonly List<string> errors = new List<string>();
        /// <summary>
        /// Kept in a field, so one delegate instance, reachable for the whole test, is passed to
        /// every native call.
        /// </summary>
        private readonly ErrorCallback onError;

        public ToolkitTests()
        {
            onError = (text, size, code) => errors.Add(code + ": " + text);
        }

        /// <summary>
        /// Reads size bytes as ANSI text; the cast to int limits a read to int.MaxValue bytes.
        /// </summary>
        private static string Text(IntPtr pointer, ulong size) => Marshal.PtrToStringAnsi(pointer, (int)size);

        [Fact]
        public void ConnectWithPropertiesAnswersTheRequestedProperties()
        {
            string answer = null;
            ConnectCallback onConnect = (properties, size) => answer = properties;
            using (var toolkit = new Toolkit())
            {
                toolkit.CreateInstance(Configuration, onError);
                // Only "site" is requested, and the answer is name=value pairs each ended by ';',
                // here "site=north;".
                toolkit.ConnectWithProperties("site", 1000, onConnect, onError);
            }

            Assert.Equal("site=north;", answer);
            Assert.Empty(errors);
        }

        [Fact]
        public void MoveToThenReadsTheDataItemsAfterThatTime()
        {
            var items = new List<IData>();
            DataCallback onData = (pointer, type) => items.Add(new Data(pointer));
            using (var toolkit = new Toolkit())
            {
                toolkit.CreateInstance(Configuration, onError);
                toolkit.Connect(1000, onError);

                // 1500 falls between the items at 1000 and 2000, so AT_OR_AFTER lands on the 2000
                // item and the 1000 item is skipped, which leaves two items to read.
                Assert.Equal(MoveStatus.MOVED_OK, toolkit.MoveTo(DateTimeOffset.FromUnixTimeMilliseconds(1500).UtcDateTime, SearchCriteria.AT_OR_AFTER, onError));
                // Reads until the status is anything other than DATA_RETRIEVED; onData adds each
                // item to items.
                while (toolkit.GetNextData(onData, onError) == GetDataStatus.DATA_RETRIEVED) { }

                Assert.Equal(2, items.Count);
                Assert.Equal(2000, items[0].GetBeginTimeStamp());
                Assert.Equal("frame two", Text(items[0].GetDataPointer(), items[0].GetDataSize()));
                var codec = items[0].GetProperty("codec");
                Assert.True(codec.IsValid());
                Assert.Equal("H264", Text(codec.GetDataPointer(), codec.GetDataSize()));
                Assert.False(items[0].GetProperty("bitrate").IsValid());
                // The children of the third top-level item come back as a vector, with begin times
                // 3000 and 3040.
                var vector = items[1].GetVector();
                Assert.Equal(new long[] { 3000, 3040 }, new[] { vector[0].GetBeginTimeStamp(), vector[1].GetBeginTimeStamp() });
                // No item begins after 3500, since the last one begins at 3000, so AFTER finds
                // nothing and returns NOT_MOVED.
                Assert.Equal(MoveStatus.NOT_MOVED, toolkit.MoveTo(DateTimeOffset.FromUnixTimeMilliseconds(3500).UtcDateTime, SearchCriteria.AFTER, onError));
            }
        }

        [Fact]
        public void ErrorsArePassedToTheCallback()
        {
            using (var toolkit = new Toolkit())
            {
                toolkit.CreateInstance(Configuration, onError);

                // Reading before Connect returns NO_DATA_AVAILABLE and passes error code 3 with
                // its text to onError.
                Assert.Equal(GetDataStatus.NO_DATA_AVAILABLE, toolkit.GetNextData((pointer, type) => { }, onError));
            }

            Assert.Equal(new[] { "3: Toolkit is not connected" }, errors);
        }
    }
}
