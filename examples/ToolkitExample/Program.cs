using System;
using System.Runtime.InteropServices;
using VideoOS.Toolkit.NetCore;

// Plays back the data items of a toolkit source: connects with properties, moves to a time and reads
// the items after it. The source's items are given in the configuration XML (see the stand-in under
// stubs/VideoOS.Toolkit.PInvoke).
class Program
{
    const string Configuration =
        "<toolkit><property name=\"device\" value=\"camera 1\"/>" +
        "<item begin=\"1000\" end=\"1040\" type=\"1\"><property name=\"codec\" value=\"H264\"/><body>frame one</body></item>" +
        "<item begin=\"2000\" end=\"2040\" type=\"1\"><property name=\"codec\" value=\"H264\"/><body>frame two</body></item>" +
        "<item begin=\"3000\" end=\"3000\" type=\"5\"><item begin=\"3000\" end=\"3040\"><body>a</body></item><item begin=\"3040\" end=\"3080\"><body>b</body></item></item>" +
        "</toolkit>";

    static string Text(IntPtr pointer, ulong size) => pointer == IntPtr.Zero ? "" : Marshal.PtrToStringAnsi(pointer, (int)size);

    static void Main()
    {
        ErrorCallback onError = (text, size, code) => Console.WriteLine("error {0}: {1}", code, text);
        ConnectCallback onConnect = (properties, size) => Console.WriteLine("connected: " + properties);
        DataCallback onData = (pointer, type) =>
        {
            var data = new Data(pointer);
            var codec = data.GetProperty("codec");
            Console.WriteLine("{0} {1}-{2} ms, '{3}', codec {4}", type, data.GetBeginTimeStamp(), data.GetEndTimeStamp(),
                Text(data.GetDataPointer(), data.GetDataSize()), codec.IsValid() ? Text(codec.GetDataPointer(), codec.GetDataSize()) : "none");
            foreach (var item in data.GetVector())
                Console.WriteLine("  sub-item {0} ms '{1}'", item.GetBeginTimeStamp(), Text(item.GetDataPointer(), item.GetDataSize()));
        };

        using (var toolkit = new Toolkit())
        {
            toolkit.CreateInstance(Configuration, onError);
            toolkit.ConnectWithProperties("device", 5000, onConnect, onError);
            Console.WriteLine("MoveTo 1.5 s: " + toolkit.MoveTo(DateTimeOffset.FromUnixTimeMilliseconds(1500).UtcDateTime, SearchCriteria.AT_OR_AFTER, onError));
            while (toolkit.GetNextData(onData, onError) == GetDataStatus.DATA_RETRIEVED) { }
            toolkit.Disconnect(onError);
            toolkit.StartLiveStream(onError); // not connected any more: the error callback reports it
        }
    }
}
