/*
 * Wraps a native toolkit library in managed classes. Toolkit keeps the instance handle that
 * CreateInstance returns and passes it, with the caller's callbacks, to the ToolkitImports entry
 * points. Data and Property wrap raw native pointers and read their fields through the same
 * imports. Results come back in two ways: as integer codes cast to MoveStatus or GetDataStatus, or
 * through cdecl delegates that the native side invokes with errors, connection properties or data
 * items. CreateInstance must run before any other Toolkit call, because every call sends the
 * handle it stores.
 */
using System;
using System.Runtime.InteropServices;

namespace VideoOS.Toolkit.NetCore {
    /// <summary>
    /// Holds a native data pointer that nothing in this class frees. Each getter forwards the
    /// pointer to a matching native accessor, so the pointer must stay valid for as long as this
    /// object is used.
    /// </summary>
    public class Data : IData
    {
        private IntPtr _pData = IntPtr.Zero;

        public Data(IntPtr pData) {
            _pData = pData;
        }

        /// <summary>
        /// The value is returned exactly as the native side gives it, with no conversion to or from
        /// DateTime, unlike MoveTo.
        /// </summary>
        public long GetBeginTimeStamp() { 
            return ToolkitImports.ImData_GetBeginTimeStamp(_pData);
        }

        public IntPtr GetDataPointer() { 
            return ToolkitImports.ImData_GetDataPointer(_pData);
        }

        public ulong GetDataSize() {
            return ToolkitImports.ImData_GetDataSize(_pData);
        }

        public long GetEndTimeStamp() {
            return ToolkitImports.ImData_GetEndTimeStamp(_pData);
        }

        /// <summary>
        /// This uses an ImMediaData accessor that is separate from GetDataPointer, so pair it with
        /// GetMediaBodySize rather than GetDataSize.
        /// </summary>
        public IntPtr GetMediaBodyPointer() {
            return ToolkitImports.ImMediaData_GetMediaBodyPointer(_pData);
        }

        public ulong GetMediaBodySize() {
            return ToolkitImports.ImMediaData_GetMediaBodySize(_pData);
        }

        /// <summary>
        /// The pointer from the native lookup is wrapped in a Property without any check here.
        /// </summary>
        public IProperty GetProperty(string propertyName) {
            return new Property(ToolkitImports.ImData_GetProperty(_pData, propertyName));
        }

        /// <summary>
        /// Copies a native array of item pointers into managed Data wrappers, then releases the
        /// native array.
        /// </summary>
        public IData[] GetVector() {
            // The native call returns the array's address and writes its element count into size;
            // a count of zero yields an empty managed array.
            var vectorPointer = ToolkitImports.ImData_GetVector(_pData, out int size);
            var items = new IData[size];
            for (var i = 0; i < size; i++) {
                // Element i sits at byte offset i times the pointer width. For example, with
                // 8-byte pointers, i = 2 reads offset 16.
                var pData = Marshal.ReadIntPtr(vectorPointer, i * IntPtr.Size);
                items[i] = new Data(pData);
            }
            // The array is deleted only after every element pointer has been copied out; the Data
            // items keep those copied pointers. This runs even when size is zero.
            ToolkitImports.ImData_DeleteVector(vectorPointer);
            return items;
        }
    }

	public partial class Property : IProperty
    {
        /// <summary>
        /// An unowned native property pointer passed to both native accessors below.
        /// </summary>
        private IntPtr _pProperty;

        public Property(IntPtr property) {
            _pProperty = property;
        }

        public IntPtr GetDataPointer() {
            return ToolkitImports.ImProperty_GetDataPointer(_pProperty);
        }

        public ulong GetDataSize() {
            return ToolkitImports.ImProperty_GetDataSize(_pProperty);
        }
    }

    /// <summary>
    /// Owns one native toolkit instance, created by CreateInstance and released by Dispose or the
    /// finalizer. Every other method forwards the stored handle plus its arguments to one import.
    /// </summary>
    public class Toolkit : IToolkit, IDisposable
    {
        /// <summary>
        /// Stays IntPtr.Zero until CreateInstance runs, and is reset to zero after disposal.
        /// </summary>
        private IntPtr _toolkitInstance = IntPtr.Zero;
        /// <summary>
        /// Kept so that DeleteInstance can receive the same error callback used at creation.
        /// Holding it in a field also keeps the delegate reachable for as long as this object is.
        /// </summary>
        private ErrorCallback _errorCallback = null;

        public Toolkit()
        {
        }

        /// <summary>
        /// Stores the returned handle before the callback, and both fields are overwritten if this
        /// is called again.
        /// </summary>
        public void CreateInstance(string xml, ErrorCallback errorCallback)
        {
            _toolkitInstance = ToolkitImports.CreateInstance(xml, errorCallback);
            _errorCallback = errorCallback;
        }

        public void Break(ErrorCallback errorCallback)
        {
            ToolkitImports.ImToolkit_Break(_toolkitInstance, errorCallback);
        }

        /// <summary>
        /// The timeout is passed through unchanged; no unit conversion happens here.
        /// </summary>
        public void Connect(long timeout, ErrorCallback errorCallback)
        {
            ToolkitImports.ImSourceToolkit_Connect(_toolkitInstance, timeout, errorCallback);
        }

        public void ConnectWithProperties(string requestedProperties, long timeout, ConnectCallback connectCallback, ErrorCallback errorCallback)
        {
            ToolkitImports.ImSourceToolkit_ConnectWithProperties(_toolkitInstance, requestedProperties, timeout, connectCallback, errorCallback);
        }

        public void Disconnect(ErrorCallback errorCallback)
        {
            ToolkitImports.ImSourceToolkit_Disconnect(_toolkitInstance, errorCallback);
        }

        public void UpdateConfiguration(string configurationName, string configurationValue, ErrorCallback errorCallback)
        {
            ToolkitImports.ImSourceToolkit_UpdateConfiguration(_toolkitInstance, configurationName, configurationValue, errorCallback);
        }

        public void StartLiveStream(ErrorCallback errorCallback)
        {
            ToolkitImports.ImLiveSourceToolkit_StartLiveStream(_toolkitInstance, errorCallback);
        }

        public void StopLiveStream(ErrorCallback errorCallback)
        {
            ToolkitImports.ImLiveSourceToolkit_StopLiveStream(_toolkitInstance, errorCallback);
        }

        /// <summary>
        /// Unlike the playback getters, the native result is returned as a raw int, not cast to
        /// GetDataStatus.
        /// </summary>
        public int GetLiveData(long timeout, DataCallback callback, ErrorCallback errorCallback)
        {
            return ToolkitImports.ImLiveSourceToolkit_GetLiveData(_toolkitInstance, timeout, callback, errorCallback);
        }

        /// <summary>
        /// Moves playback to a point in time chosen by searchCriteria and reports whether the
        /// position changed.
        /// </summary>
        public MoveStatus MoveTo(DateTime timestamp, SearchCriteria searchCriteria, ErrorCallback errorCallback)
        {
            // DateTimeOffset takes its offset from timestamp.Kind: a Utc value gets offset zero,
            // while Local or Unspecified values get the machine's local offset. For example, one
            // second past the Unix epoch in UTC becomes 1000.
            var posix = (new DateTimeOffset(timestamp)).ToUnixTimeMilliseconds();
            // The criteria enum is sent as its declaration index, from NEAREST = 0 to AT_OR_AFTER
            // = 4.
            var result = ToolkitImports.ImPlaybackSourceToolkit_MoveTo(_toolkitInstance, posix, (int)searchCriteria, errorCallback);
            // A native code other than 0 or 1 becomes an unnamed MoveStatus value rather than
            // throwing an exception.
            return (MoveStatus)result;
        }

        public MoveStatus MoveFirst(ErrorCallback errorCallback)
        {
            var result = ToolkitImports.ImPlaybackSourceToolkit_MoveFirst(_toolkitInstance, errorCallback);
            return (MoveStatus)result;
        }

        public MoveStatus MoveLast(ErrorCallback errorCallback)
        {
            var result = ToolkitImports.ImPlaybackSourceToolkit_MoveLast(_toolkitInstance, errorCallback);
            return (MoveStatus)result;
        }

        public GetDataStatus GetNextData(DataCallback callback, ErrorCallback errorCallback)
        {
            var result = ToolkitImports.ImPlaybackSourceToolkit_GetNextData(_toolkitInstance, callback, errorCallback);
            return (GetDataStatus)result;
        }

        public GetDataStatus GetPreviousData(DataCallback callback, ErrorCallback errorCallback)
        {
            var result = ToolkitImports.ImPlaybackSourceToolkit_GetPreviousData(_toolkitInstance, callback, errorCallback);
            return (GetDataStatus)result;
        }

        /// <summary>
        /// GC.SuppressFinalize stops the finalizer from running after an explicit Dispose, so that
        /// path calls DeleteInstance once.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted, so the explicit path and the finalizer path release
        /// the handle the same way.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            ToolkitImports.DeleteInstance(_toolkitInstance, _errorCallback);
            // The handle is cleared after release, so later calls pass IntPtr.Zero instead of the
            // released pointer.
            _toolkitInstance = IntPtr.Zero;
        }

        ~Toolkit() {
            Dispose(false);
        }
    }

    /// <summary>
    /// All entry points live in one native library. No CallingConvention or CharSet is given, so
    /// platform defaults govern how the calls and string arguments are marshaled.
    /// </summary>
    public class ToolkitImports {
        [DllImport("VideoOS.Toolkit.PInvoke.dll", EntryPoint ="CreateInstance")]
        public static extern IntPtr CreateInstance(string xml, ErrorCallback errorCallback);

        [DllImport("VideoOS.Toolkit.PInvoke.dll", EntryPoint ="DeleteInstance")]
        public static extern void DeleteInstance(IntPtr instance, ErrorCallback errorCallback);

        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern void ImToolkit_Break(IntPtr instance, ErrorCallback errorCallback);

        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern void ImSourceToolkit_Connect(IntPtr instance, long timeout, ErrorCallback errorCallback);

        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern void ImSourceToolkit_ConnectWithProperties(IntPtr instance, string requestedProperties, long timeout, ConnectCallback connectCallback, ErrorCallback errorCallback);

        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern void ImSourceToolkit_Disconnect(IntPtr instance, ErrorCallback errorCallback);

        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern void ImSourceToolkit_UpdateConfiguration(IntPtr instance, string configurationName, string configurationValue, ErrorCallback errorCallback);

        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern void ImLiveSourceToolkit_StartLiveStream(IntPtr instance, ErrorCallback errorCallback);

        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern void ImLiveSourceToolkit_StopLiveStream(IntPtr instance, ErrorCallback errorCallback);

        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern int ImLiveSourceToolkit_GetLiveData(IntPtr instance, long timeout, DataCallback callback, ErrorCallback errorCallback);

        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern int ImPlaybackSourceToolkit_MoveTo(IntPtr instance, long timestamp, int searchCriteria, ErrorCallback errorCallback);

        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern int ImPlaybackSourceToolkit_MoveFirst(IntPtr instance, ErrorCallback errorCallback);

        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern int ImPlaybackSourceToolkit_MoveLast(IntPtr instance, ErrorCallback errorCallback);

        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern int ImPlaybackSourceToolkit_GetNextData(IntPtr instance, DataCallback callback, ErrorCallback errorCallback);

        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern int ImPlaybackSourceToolkit_GetPreviousData(IntPtr instance, DataCallback callback, ErrorCallback errorCallback);

        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern ulong ImMediaData_GetMediaBodySize(IntPtr pData);

        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern IntPtr ImMediaData_GetMediaBodyPointer(IntPtr pData);

        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern ulong ImData_GetDataSize(IntPtr pData);

        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern IntPtr ImData_GetDataPointer(IntPtr pData);

        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern long ImData_GetBeginTimeStamp(IntPtr pData);

        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern long ImData_GetEndTimeStamp(IntPtr pData);

        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern IntPtr ImData_GetProperty(IntPtr pData, string propertyName);

        /// <summary>
        /// The element count comes back through the out parameter, and the return value is the
        /// pointer array that Data.GetVector reads.
        /// </summary>
        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern IntPtr ImData_GetVector(IntPtr pData, out int size);

        /// <summary>
        /// Data.GetVector ignores this return value.
        /// </summary>
        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern IntPtr ImData_DeleteVector(IntPtr pData);

        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern IntPtr ImProperty_GetDataPointer(IntPtr property);

        [DllImport("VideoOS.Toolkit.PInvoke.dll")]
        public static extern ulong ImProperty_GetDataSize(IntPtr property);
    }

    /// <summary>
    /// Cdecl tells the marshaler how native code will invoke this delegate, so the native side must
    /// call it with that convention.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ConnectCallback(string propertiesStr, ulong propertiesSize);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DataCallback(IntPtr dataPtr, DataType dataType);

    /// <summary>
    /// Members take the values 0 through 9 in declaration order, so reordering them changes what
    /// each native data-type code maps to.
    /// </summary>
    public enum DataType {
        Unknown,
        MediaData,
        Image,
        OutOfBandData,
        MetaData,
        MediaDataVector,
        ExportData,
        SequenceInfoData,
        MotionLevelGridData,
        EventData
    }

    /// <summary>
    /// The error text arrives with a separate size and an integer code, and all three are passed as
    /// the native side supplies them.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void  ErrorCallback(string errorStr, ulong errSize, int errorCode);

    /// <summary>
    /// GetNextData and GetPreviousData cast native codes to these values: 0 is DATA_RETRIEVED and 1
    /// is NO_DATA_AVAILABLE.
    /// </summary>
    public enum GetDataStatus {
        DATA_RETRIEVED,
        NO_DATA_AVAILABLE
    }

    /// <summary>
    /// The read-only view of a native data item that Data implements by pointer forwarding.
    /// </summary>
    public interface IData {
        IntPtr GetDataPointer();

        ulong GetDataSize();

        ulong GetMediaBodySize();

        IntPtr GetMediaBodyPointer();

        long GetBeginTimeStamp();

        long GetEndTimeStamp();

        IProperty GetProperty(string propertyName);

        IData[] GetVector();
    }

    public interface IProperty {
        IntPtr GetDataPointer();

        ulong GetDataSize();

        bool IsValid();
    }

    /// <summary>
    /// The operations Toolkit implements. Each one except CreateInstance depends on the handle that
    /// CreateInstance stores.
    /// </summary>
    public interface IToolkit {
        void CreateInstance(string xml, ErrorCallback errorCallback);

        void Break(ErrorCallback errorCallback);

        void Connect(long timeout, ErrorCallback errorCallback);

        void ConnectWithProperties(string requestedProperties, long timeout, ConnectCallback connectCallback, ErrorCallback errorCallback);

        void Disconnect(ErrorCallback errorCallback);

        void UpdateConfiguration(string configurationName, string configurationValue, ErrorCallback errorCallback);

        void StartLiveStream(ErrorCallback errorCallback);

        void StopLiveStream(ErrorCallback errorCallback);

        int GetLiveData(long timeout, DataCallback callback, ErrorCallback errorCallback);

        MoveStatus MoveTo(DateTime timestamp, SearchCriteria searchCriteria, ErrorCallback errorCallback);

        MoveStatus MoveFirst(ErrorCallback errorCallback);

        MoveStatus MoveLast(ErrorCallback errorCallback);
        
        GetDataStatus GetNextData(DataCallback callback, ErrorCallback errorCallback);

        GetDataStatus GetPreviousData(DataCallback callback, ErrorCallback errorCallback);
    }

    /// <summary>
    /// The playback move methods cast native codes to these values: 0 is MOVED_OK and 1 is
    /// NOT_MOVED.
    /// </summary>
    public enum MoveStatus {
        MOVED_OK,
        NOT_MOVED
    }

    /// <summary>
    /// MoveTo sends these as integers by declaration order, so their positions must match the codes
    /// the native side expects.
    /// </summary>
    public enum SearchCriteria {
        NEAREST,
        BEFORE,
        AT_OR_BEFORE,
        AFTER,
        AT_OR_AFTER
    }
}
