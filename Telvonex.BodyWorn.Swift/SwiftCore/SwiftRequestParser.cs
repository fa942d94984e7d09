using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Telvonex.BodyWorn.Swift.SwiftInterfaces;

namespace Telvonex.BodyWorn.Swift.SwiftCore
{
    /// <summary>
    /// Reads the parts of a request: the path below the API path, the JSON body, and the headers
    /// describing an uploaded file.
    /// </summary>
    internal static class SwiftRequestParser
    {
        public const string ApiPath = "v1.0/Bodyworn";
        public const string PasswordHeader = "X-Auth-Key";
        public const string TokenHeader = "X-Auth-Token";
        public const string FileTypeHeader = "X-Object-Meta-FileType";
        public const string StartTimeHeader = "X-Object-Meta-StartTime";
        public const string StopTimeHeader = "X-Object-Meta-StopTime";

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            Converters = { new KnownEnumConverter() }
        };

        /// <summary>
        /// Path segments after v1.0/Bodyworn/, unescaped; null when the path is not below it.
        /// </summary>
        public static string[] GetPathSegments(Uri url)
        {
            var path = url.AbsolutePath;
            var index = path.IndexOf("/" + ApiPath + "/", StringComparison.OrdinalIgnoreCase);
            if (index < 0)
            {
                return null;
            }

            return path.Substring(index + ApiPath.Length + 2)
                       .Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                       .Select(Uri.UnescapeDataString)
                       .ToArray();
        }

        /// <summary>
        /// Reads the JSON body into a new T; an empty body gives a T with default values.
        /// </summary>
        public static T ReadJsonBody<T>(HttpListenerRequest request) where T : new()
        {
            string json;
            // JSON is UTF-8; HttpListener would fall back to the system code page.
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                json = reader.ReadToEnd();
            }

            if (string.IsNullOrWhiteSpace(json))
            {
                return new T();
            }

            return JsonConvert.DeserializeObject<T>(json, JsonSettings) ?? new T();
        }

        /// <summary>
        /// An uploaded file: the request body as stream, its content type and the file type and
        /// times from the object headers.
        /// </summary>
        public static void ReadUploadedFile(HttpListenerRequest request, string fileName, ObjectDto objectDto)
        {
            objectDto.FileName = fileName;
            objectDto.RequestStream = request.InputStream;
            objectDto.ContentType = request.ContentType;
            objectDto.FileType = (SwiftFileType)KnownEnumConverter.Parse(typeof(SwiftFileType), request.Headers[FileTypeHeader]);
            objectDto.StartTimeIso = ParseIsoTime(request.Headers[StartTimeHeader]);
            objectDto.StopTimeIso = ParseIsoTime(request.Headers[StopTimeHeader]);
            objectDto.StartTime = objectDto.StartTimeIso;
            objectDto.StopTime = objectDto.StopTimeIso;
        }

        public static string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value, JsonSettings);
        }

        /// <summary>
        /// ISO 8601 time as UTC; a missing header gives DateTime.MinValue, a malformed one throws
        /// FormatException.
        /// </summary>
        private static DateTime ParseIsoTime(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return DateTime.MinValue;
            }

            return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }
    }
}
