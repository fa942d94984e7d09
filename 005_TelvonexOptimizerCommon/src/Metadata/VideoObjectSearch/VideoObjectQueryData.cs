/*
 * Message contracts for the video object queries exchanged between the reader and the servers.
 * VideoObjectQueryData is the envelope: its MessageType tells handlers what it carries, Parameters
 * is filled for data queries, and Result is filled for discovery and data results. All three types
 * are immutable after construction and are serialized by their DataMember names, two of which
 * differ from the C# property names.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Telvonex.OptimizerCommon.Persistence.Json;
using Telvonex.OptimizerCommon.Util;
using Telvonex.OptimizerCommon.Util.Data;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    [Localizable(false)]
    [DataContract]
    internal class VideoObjectQueryData
    {
        /// <summary>
        /// Newtonsoft.Json builds the object through this constructor because the properties have
        /// no setters. Parameters and result default to null, as in a discovery query.
        /// </summary>
        [JsonConstructor]
        public VideoObjectQueryData(SafeEnum<MessageType> messageType, VideoObjectQueryParameters parameters = null, VideoObjectQueryResult result = null)
        {
            MessageType = messageType;
            Parameters = parameters;
            Result = result;
        }

        /// <summary>
        /// Read and written through SafeEnumConverter; handlers cast the value to MessageType
        /// before switching on it.
        /// </summary>
        [DataMember(Name = "MessageType")]
        [JsonConverter(typeof(SafeEnumConverter<MessageType>))]
        public SafeEnum<MessageType> MessageType { get; }

        [DataMember(Name = "Parameters")]
        public VideoObjectQueryParameters Parameters { get; }

        [DataMember(Name = "Result")]
        public VideoObjectQueryResult Result { get; }
    }

    [Localizable(false)]
    [DataContract]
    internal class VideoObjectQueryParameters
    {
        [JsonConstructor]
        public VideoObjectQueryParameters(List<DeviceParameters> deviceParametersList, bool ascendingOrder, int pageSize)
        {
            DeviceParametersList = deviceParametersList;
            AscendingOrder = ascendingOrder;
            PageSize = pageSize;
        }

        [DataMember(Name = "DeviceParameters")]
        public List<DeviceParameters> DeviceParametersList { get; }

        [DataMember(Name = "AscendingOrder")]
        public bool AscendingOrder { get; }

        /// <summary>
        /// Set from the reader's pageSize, which is 10000 by default.
        /// </summary>
        [DataMember(Name = "PageSize")]
        public int PageSize { get; }
    }

    [Localizable(false)]
    [DataContract]
    internal class VideoObjectQueryResult
    {
        [DataMember(Name = "DeviceReports")]
        public Dictionary<DeviceId, DeviceReport> DeviceReports { get; } = new Dictionary<DeviceId, DeviceReport>();

        [JsonConstructor]
        public VideoObjectQueryResult(Dictionary<DeviceId, DeviceReport> deviceReports, List<VideoObject> videoObjects)
        {
            // Replaces the empty dictionary from the initializer with the argument, whatever was
            // passed.
            DeviceReports = deviceReports;
            VideoObjects = videoObjects;
        }

        [DataMember(Name = "Objects")]
        public List<VideoObject> VideoObjects { get; }
    }
}
