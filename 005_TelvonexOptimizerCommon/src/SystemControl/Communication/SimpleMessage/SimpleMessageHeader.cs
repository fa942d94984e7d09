/*
 * Defines the header of a simple message and converts it to and from the key/value list carried as
 * Message data. The parsing constructor reads a received list by key and skips unknown keys. The
 * other constructor builds an outgoing header, and PropertyList writes all seven keys back out.
 * PartIndex and IsLastPart mark one fragment of a payload that may be split over several messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.SimpleMessage
{
    [Serializable]
    [Localizable(false)]
    internal class SimpleMessageHeader
    {
        /// <summary>
        /// Version defaults to CurrentVersion, and parsing overwrites it only when a Version key is
        /// present.
        /// </summary>
        public int Version { get; } = CurrentVersion;

        public SimpleMessageHeader(object data)
        {
            var list = data as List<KeyValuePair<string, string>>;
            if (list == null)
            {
                throw new Exception(string.Format("Message data ({0}) does not contain a property list", data.GetType()));
            }
            // Only the number of entries is checked. A key that is absent leaves its property at
            // the type default: 0, null or false.
            if (list.Count < 7)
            {
                throw new Exception("Property list with at least 7 values is expected");
            }
            foreach (var e in list)
            {
                switch (e.Key)
                {
                    case "Version":
                        // int.Parse and bool.Parse throw on a malformed value, so one bad entry
                        // fails the whole header.
                        Version = int.Parse(e.Value);
                        break;
                    case "Origin":
                        Origin = int.Parse(e.Value);
                        break;
                    case "Signal":
                        Signal = int.Parse(e.Value);
                        break;
                    case "Cookie":
                        Cookie = e.Value;
                        break;
                    case "Payload":
                        Payload = e.Value;
                        break;
                    case "PartIndex":
                        PartIndex = int.Parse(e.Value);
                        break;
                    case "IsLastPart":
                        IsLastPart = bool.Parse(e.Value);
                        break;
                }
            }
        }

        public SimpleMessageHeader(int origin, int signal, string cookie, string payload = null, int partIndex = 0, bool isLastPart = true)
        {
            Origin = origin;
            Signal = signal;
            Cookie = cookie;
            Payload = payload;
            PartIndex = partIndex;
            IsLastPart = isLastPart;
        }

        /// <summary>
        /// A new list is built on each get. Numbers and booleans are formatted with the invariant
        /// culture so the parsing constructor can read them back; for example, IsLastPart true
        /// becomes "True".
        /// </summary>
        public List<KeyValuePair<string, string>> PropertyList =>
            new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>(nameof(Version), Version.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>(nameof(Origin), Origin.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>(nameof(Signal), Signal.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>(nameof(Cookie), Cookie),
                new KeyValuePair<string, string>(nameof(Payload), Payload),
                new KeyValuePair<string, string>(nameof(PartIndex), PartIndex.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>(nameof(IsLastPart), IsLastPart.ToString(CultureInfo.InvariantCulture))
            };

        public int Origin { get; }

        public int Signal { get; }

        public string Cookie { get; }

        public string Payload { get; }

        public int PartIndex { get; }

        public bool IsLastPart { get; }

        public override string ToString()
        {
            var s = $"{nameof(SimpleMessageHeader)}(v{Version})" +
                $" - {nameof(Origin)}: {Origin} {nameof(Signal)}: {Signal} {nameof(Cookie)}: \"{Cookie}\"";

            // Payload size counts two bytes per UTF-16 char, so a 500-char payload shows as
            // 1000bytes.
            if (Signal == SimpleMessageSignal.Data)
            {
                s += $" Payload size: {Payload.Length * 2}bytes";
                // Part details are added only for fragmented data, meaning anything other than a
                // single part with index 0 that is marked last.
                if (!IsLastPart || PartIndex != 0)
                {
                    s += $" Part index: {PartIndex}";
                    s += IsLastPart ? " [last]" : string.Empty;
                }
            }
            return s;
        }

        /// <summary>
        /// Headers parsed with a Version above this value are dropped by SimpleMessageServer.
        /// </summary>
        public static int CurrentVersion { get; } = 1;
    }
}
