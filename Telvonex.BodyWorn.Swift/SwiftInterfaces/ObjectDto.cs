using System;
using System.IO;
using Newtonsoft.Json;

namespace Telvonex.BodyWorn.Swift.SwiftInterfaces
{
    /// <summary>
    /// An object of a container: an uploaded file (its stream, content type, file type and times)
    /// or a metadata object (a bookmark made in the app), or the id of a managed device.
    /// </summary>
    public class ObjectDto
    {
        public string FileName { get; set; }

        /// <summary>
        /// The uploaded file's content: the request body, read once by the handler.
        /// </summary>
        [JsonIgnore]
        public Stream RequestStream { get; set; }

        public string ContentType { get; set; }

        public SwiftFileType FileType { get; set; }

        public SwiftObjectType ObjectType { get; set; }

        /// <summary>
        /// Start and stop of an uploaded file, from its ISO 8601 headers (UTC).
        /// </summary>
        public DateTime StartTimeIso { get; set; }

        public DateTime StopTimeIso { get; set; }

        /// <summary>
        /// Start and stop of a metadata object (UTC).
        /// </summary>
        public DateTime StartTime { get; set; }

        public DateTime StopTime { get; set; }

        public string Description { get; set; }

        public string CategoryId { get; set; }

        public string CategoryName { get; set; }

        /// <summary>
        /// Tags separated by ';'.
        /// </summary>
        public string Tags { get; set; }
    }
}
