/*
 * Parses a device's media clip list reply into MediaClip objects, reading one clip from each group
 * of three lines. Clips compare, hash and print by Name alone, so lists from different speakers
 * can be matched by name even when the same clip has different numbers or locations on each
 * device.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager
{
    public class MediaClip
    {
        /// <summary>
        /// Without the Singleline option the dot never matches a newline, so each capture runs only
        /// to the end of its line.
        /// </summary>
        private static Regex numberNameRegex = new Regex(@"root.MediaClip.M([\d]+).Name=(.+)", RegexOptions.Multiline | RegexOptions.Compiled);
        private static Regex locationRegex = new Regex(@"root.MediaClip.M[\d]+.Location=(.+)", RegexOptions.Multiline | RegexOptions.Compiled);

        public string Location { get; set; }
        public string Name { get; set; }
        public int Number { get; set; }

        public static List<MediaClip> CreateMediaClips(string input)
        {
            var mediaClips = new List<MediaClip>();
            var lines = input.Split('\n');

            // Skip line 0 and last two lines
            for (var i = 1; i < lines.Length - 2; i += 3)
            {
                var clipLines = new[] { lines[i], lines[i + 1], lines[i + 2] };
                var newMediaClip = CreateNewMediaClip(string.Join("\n", clipLines), clipLines);
                // When a name repeats, the first clip is kept and later ones are dropped, so a
                // list never holds two equal clips.
                if (mediaClips.Any(m => newMediaClip.Name == m.Name))
                    continue;
                mediaClips.Add(newMediaClip);
            }

            return mediaClips;
        }

        /// <summary>
        /// Only Name is compared; Number and Location are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is MediaClip clipToCompareWith))
                return false;

            if (clipToCompareWith.Name == Name)
                return true;

            return false;
        }

        public override int GetHashCode() => Name.GetHashCode();

        public override string ToString() => Name;

        private static MediaClip CreateNewMediaClip(string input, string[] clipLines)
        {
            var mediaClip = new MediaClip();
            var numberNameMatch = numberNameRegex.Match(input);
            var locationMatch = locationRegex.Match(input);

            // This exact message is what ListClipsOnSpeakerAsync checks for before trying the
            // device again.
            if (!numberNameMatch.Success && !locationMatch.Success)
                throw new System.Exception(AudioErrors.EmptyMediaClipBug);
  
            // Temporary hack since some cameras does not return name
            if (!numberNameMatch.Success && locationMatch.Success)
            {
                // The file name of the group's second line, without its extension, is added to the
                // end of the text and the pattern is tried again. Example: a group ending
                // "M3.Name=" whose second line ends "/clips/bell.au" becomes "M3.Name=bell".
                input += Path.GetFileNameWithoutExtension(clipLines[1]);
                numberNameMatch = numberNameRegex.Match(input);
            }

            // A failed match gives an empty group, so this also throws when no Name line could be
            // found.
            if (!int.TryParse(numberNameMatch.Groups[1].Value, out var number))
                throw new System.Exception("Failed to parse media clip number");

            mediaClip.Number = number;           
            mediaClip.Name = numberNameMatch.Groups[2].Value;
            // A failed location match leaves Location as an empty string.
            mediaClip.Location = locationMatch.Groups[1].Value;
            return mediaClip;
        }
    }
}
