/*
 * Turns recording metadata from a body-worn camera into a bookmark on the matching platform
 * camera, and can delete that camera's bookmarks. Both public operations resolve a SourceId to a
 * camera through DriverManagement, then look up a configuration item using the camera's Id parsed
 * as a Guid. Creating a bookmark either updates an existing bookmark with the same begin and end
 * times, merging its parsed description with the new properties, or creates a new one.
 * CreateBookmarkText writes the description as "Field: value" lines and GetBookmarkProperties
 * reads them back, so the two formats must stay in step. The async methods do their work
 * synchronously before returning a completed task.
 */
using System;
using Telvonex.BodyWornCamera.Recording;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.BodyWornCameraService.Properties;
using Telvonex.BodyWornCameraService.Swift.Metadata;
using Telvonex.BodyWornCamera;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.Data;
using PlatformBookmarkService = VideoOS.Platform.Data.BookmarkService;
using Environment = VideoOS.Platform.SDK.Environment;

namespace Telvonex.BodyWornCameraService.Management
{
    internal class BookmarkService : IBookmarkService
    {
        /// <summary>
        /// Decides the header text: in DeviceCentric mode with a non-empty user name the header
        /// shows the user, otherwise it shows the camera's display name.
        /// </summary>
        private readonly SystemMode systemMode;

        public BookmarkService(SystemMode systemMode)
        {
            this.systemMode = systemMode;
        }

        /// <summary>
        /// The whole creation runs on the caller's thread and ct is never checked. Exceptions from
        /// CreateBookmark are thrown directly to the caller rather than carried by the returned
        /// task.
        /// </summary>
        public Task CreateBookmarkAsync(DateTime startTime, DateTime endTime, SourceId sourceId, PropertyCollection propertyCollection, CancellationToken ct = default(CancellationToken))
        {
            this.CreateBookmark(startTime, endTime, sourceId, propertyCollection);
            return Task.CompletedTask;
        }

        public Task DeleteAllBookmarksAsync(SourceId sourceId, CancellationToken ct = default(CancellationToken))
        {
            IDriverManagement driverManagement = new DriverManagement();
            driverManagement.GetCamera(sourceId, out var camera);
            // If no configuration item exists for the camera, nothing is deleted and no error is
            // raised. Unlike creation, the configuration is not reloaded first.
            var item = Configuration.Instance.GetItem(new Guid(camera.Id), Kind.Camera);
            if (item != null)
            {
                this.DeleteAllBookmarks(item.FQID);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes one line per non-blank property in a fixed order: user, category, tags, camera,
        /// activation method, start location, end location, notes. Missing or whitespace-only
        /// values are skipped, so an empty collection yields an empty string.
        /// </summary>
        public string CreateBookmarkText(PropertyCollection propertyCollection)
        {
            var sb = new StringBuilder();
            if (propertyCollection.TryGetText(KnownProperties.PropNameUserName, out var user) && !string.IsNullOrWhiteSpace(user))
            {
                sb = this.BookmarkWriteLine(sb, Resources.BookmarkFieldUser, user);
            }

            if (propertyCollection.TryGetText(KnownProperties.PropNameCategory, out var category) && !string.IsNullOrWhiteSpace(category))
            {
                sb = this.BookmarkWriteLine(sb, Resources.BookmarkFieldCategory, category);
            }

            if (propertyCollection.TryGetText(KnownProperties.PropNameTags, out var tags) && !string.IsNullOrWhiteSpace(tags))
            {
                sb = this.BookmarkWriteLine(sb, Resources.BookmarkFieldTags, tags);
            }

            if (propertyCollection.TryGetText(KnownProperties.PropNameCameraName, out var cameraName) && !string.IsNullOrWhiteSpace(cameraName))
            {
                // When a serial number is present it is added in parentheses, for example camera
                // name "Cam 7" and serial "A12" give "Cam 7 (A12)".
                if (propertyCollection.TryGetText(KnownProperties.PropNameBwcSerialNumber, out var bwcSerialNumber) && !string.IsNullOrWhiteSpace(bwcSerialNumber))
                {
                    sb = this.BookmarkWriteLine(sb, Resources.BookmarkFieldCamera, $"{cameraName} ({bwcSerialNumber})");
                }
                else
                {
                    sb = this.BookmarkWriteLine(sb, Resources.BookmarkFieldCamera, cameraName);
                }
            }

            if (propertyCollection.TryGetText(KnownProperties.PropNameTriggerOn, out var triggerOn) && !string.IsNullOrWhiteSpace(triggerOn))
            {
                sb = this.BookmarkWriteLine(sb, Resources.BookmarkFieldActivationMethod, triggerOn);
            }

            if (propertyCollection.TryGetText(KnownProperties.PropNameTriggerOnLocation, out var triggerOnLocation) && !string.IsNullOrWhiteSpace(triggerOnLocation))
            {
                var location = TriggerLocationParser.Parse(triggerOnLocation);
                // Five decimals and the invariant culture keep a point as the decimal separator in
                // every locale. For example, 55.6761234 and 12.5683371 become "55.67612 12.56834
                // ", including the trailing space.
                var formattedLocation = location.Latitude.ToString("0.00000", CultureInfo.InvariantCulture) + " " + location.Longitude.ToString("0.00000", CultureInfo.InvariantCulture) + " ";
                sb = this.BookmarkWriteLine(sb, Resources.BookmarkFieldLocationAtStart, formattedLocation);
            }

            if (propertyCollection.TryGetText(KnownProperties.PropNameTriggerOffLocation, out var triggerOffLocation) && !string.IsNullOrWhiteSpace(triggerOffLocation))
            {
                var location = TriggerLocationParser.Parse(triggerOffLocation);
                var formattedLocation = location.Latitude.ToString("0.00000", CultureInfo.InvariantCulture) + " " + location.Longitude.ToString("0.00000", CultureInfo.InvariantCulture) + " ";
                sb = this.BookmarkWriteLine(sb, Resources.BookmarkFieldLocationAtEnd, formattedLocation);
            }

            if (propertyCollection.TryGetText(KnownProperties.PropNameNotes, out var notes) && !string.IsNullOrWhiteSpace(notes))
            {
                // Notes are written last and keep their colons, so they can span several lines.
                // GetBookmarkProperties treats everything from its notes marker to the end of the
                // text as the notes value.
                sb = this.BookmarkWriteLine(sb, Resources.BookmarkFieldNotes, notes, false);
            }

            return sb.ToString();
        }

        /// <summary>
        /// A non-empty category adds a "[category] " prefix. For example, category "Traffic" and
        /// user "unit4" in DeviceCentric mode give "[Traffic] unit4"; in any other mode the result
        /// is "[Traffic] " followed by the camera's display name.
        /// </summary>
        private string CreateBookmarkHeaderText(Camera camera, PropertyCollection propertyCollection)
        {
            propertyCollection.TryGetText(KnownProperties.PropNameUserName, out var user);
            propertyCollection.TryGetText(KnownProperties.PropNameCategory, out var category);

            var header = string.Empty;
            if (!string.IsNullOrEmpty(category))
            {
                header += "[" + category + "] ";
            }

            if (this.systemMode == SystemMode.DeviceCentric && !string.IsNullOrEmpty(user))
            {
                header += user;
            }
            else
            {
                header += camera.DisplayName;
            }

            return header;
        }

        /// <summary>
        /// Colons in the value become periods by default, for example "a: b" becomes "a. b". This
        /// keeps each line to one ": " separator, so reading it back splits it into exactly two
        /// parts.
        /// </summary>
        private StringBuilder BookmarkWriteLine(StringBuilder sb, string name, string value, bool replaceSemicolons = true)
        {
            if (replaceSemicolons)
            {
                value = value.Replace(':', '.');
            }

            sb.AppendLine(name + ": " + value);
            return sb;
        }

        private void CreateBookmark(DateTime startTime, DateTime endTime, SourceId sourceId, PropertyCollection propertyCollection)
        {
            IDriverManagement driverManagement = new DriverManagement();
            driverManagement.GetCamera(sourceId, out var camera);
            var item = Configuration.Instance.GetItem(new Guid(camera.Id), Kind.Camera);
            // When the item is missing, the current site's configuration is reloaded once and the
            // lookup is retried. A second miss throws.
            if (item == null)
            {
                Environment.ReloadConfiguration(EnvironmentManager.Instance.CurrentSite);
                item = Configuration.Instance.GetItem(new Guid(camera.Id), Kind.Camera);
                if (item == null)
                {
                    throw new Exception("Failed to set bookmark. Could not find camera: " + camera.Id);
                }
            }

            // Enforces a minimum length of one second, which also covers an end time earlier than
            // the start. For example, start 10:00:00 and end 10:00:00.4 give an end of 10:00:01.
            if (endTime < (startTime + TimeSpan.FromSeconds(1)))
            {
                endTime = startTime.AddSeconds(1);
            }

            // Only a found bookmark whose begin and end both equal the requested times counts as
            // the same recording. Any other result leads to a new bookmark being created.
            var existingBookmark = this.FindBookmark(item.FQID, startTime);
            if (existingBookmark != null && existingBookmark.TimeBegin == startTime && existingBookmark.TimeEnd == endTime)
            {
                var oldProperties = this.GetBookmarkProperties(existingBookmark.Description);
                // The merged collection rebuilds both header and description, so earlier values
                // that were parsed back from the stored description are combined with the new
                // ones.
                var mergedProperties = propertyCollection.Merge(oldProperties);
                existingBookmark.Header = this.CreateBookmarkHeaderText(camera, mergedProperties);
                existingBookmark.Description = this.CreateBookmarkText(mergedProperties);

                PlatformBookmarkService.Instance.BookmarkUpdate(existingBookmark);
                return;
            }

            // The start time fills both the begin and the trigger time, and the reference argument
            // is left null.
            PlatformBookmarkService.Instance.BookmarkCreate(
                item.FQID,
                startTime,
                startTime,
                endTime,
                null,
                this.CreateBookmarkHeaderText(camera, propertyCollection),
                this.CreateBookmarkText(propertyCollection));
        }

        /// <summary>
        /// The notes section is cut off first, from its marker to the end, so that multi-line notes
        /// survive. Each remaining line is split on ": " and kept only when it has exactly two
        /// parts and a recognised label. For example, a value that still held ": " produces three
        /// parts and the line is dropped.
        /// </summary>
        private PropertyCollection GetBookmarkProperties(string bookmarkText)
        {
            var properties = new PropertyCollection("Bookmark");
            var propNamesAsStr = KnownProperties.PropNameNotes + ": ";
            string notesField = null;
            var notesFieldStartIndex = bookmarkText.IndexOf(propNamesAsStr);
            if (notesFieldStartIndex >= 0)
            {
                notesField = bookmarkText.Substring(notesFieldStartIndex, (bookmarkText.Length - notesFieldStartIndex));
                bookmarkText = bookmarkText.Substring(0, notesFieldStartIndex);
            }

            // Removing empty entries stops each "\r\n" pair from producing a blank field.
            var lines = bookmarkText.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var field in lines)
            {
                var strs = Regex.Split(field, ": ");
                if (strs.Length == 2)
                {
                    var propName = this.GetKnownPropertyNameForBookmarkField(strs[0]);

                    // Remove location data, this is only calculated if properties are written.
                    if (string.IsNullOrEmpty(propName) == false &&
                        propName != KnownProperties.PropNameTriggerOnLocation &&
                        propName != KnownProperties.PropNameTriggerOffLocation)
                    {
                        properties.AddProperty(propName, strs[1]);
                    }
                }
            }

            if (notesFieldStartIndex >= 0)
            {
                // Skips past the marker, so the value also keeps the line break that AppendLine
                // added after the notes.
                properties.AddProperty(KnownProperties.PropNameNotes, notesField.Substring(propNamesAsStr.Length, (notesField.Length - propNamesAsStr.Length)));
            }

            return properties;
        }

        /// <summary>
        /// Maps the resource labels back to property names. Notes are absent because they are
        /// parsed separately. Any unknown label returns an empty string, which the caller treats as
        /// a line to skip.
        /// </summary>
        private string GetKnownPropertyNameForBookmarkField(string bookmarkFieldName)
        {
            if (bookmarkFieldName == Resources.BookmarkFieldUser)
            {
                return KnownProperties.PropNameUserName;
            }

            if (bookmarkFieldName == Resources.BookmarkFieldCamera)
            {
                return KnownProperties.PropNameCameraName;
            }

            if (bookmarkFieldName == Resources.BookmarkFieldCategory)
            {
                return KnownProperties.PropNameCategory;
            }

            if (bookmarkFieldName == Resources.BookmarkFieldActivationMethod)
            {
                return KnownProperties.PropNameTriggerOn;
            }

            if (bookmarkFieldName == Resources.BookmarkFieldLocationAtStart)
            {
                return KnownProperties.PropNameTriggerOnLocation;
            }

            if (bookmarkFieldName == Resources.BookmarkFieldLocationAtEnd)
            {
                return KnownProperties.PropNameTriggerOffLocation;
            }

            if (bookmarkFieldName == Resources.BookmarkFieldTags)
            {
                return KnownProperties.PropNameTags;
            }

            return string.Empty;
        }

        /// <summary>
        /// Searches this camera only, starting at startTime with a zero span and at most one
        /// result, and returns that result or null.
        /// </summary>
        private Bookmark FindBookmark(FQID cameraId, DateTime startTime)
        {
            var cameraFqids = new[] { cameraId };
            var kinds = new[] { Kind.Camera };
            var bookmarks = PlatformBookmarkService.Instance.BookmarkSearchTime(cameraId.ServerId, startTime, 0, 1, kinds, cameraFqids, null, null);
            if (bookmarks.Count() > 0)
            {
                return bookmarks[0];
            }

            return null;
        }

        private void DeleteAllBookmarks(FQID cameraId)
        {
            var cameraFqids = new[] { cameraId };
            var kinds = new[] { Kind.Camera };
            var searchDays = 1000;
            // The window starts 1000 days before now and its span is 1000 days counted in
            // microseconds: 1000 × 86,400 × 1,000,000 = 86,400,000,000,000. The 24L keeps this
            // arithmetic in long, because int would overflow. With the result limit of 1000, one
            // call deletes at most 1000 bookmarks, and older ones are not found.
            var bookmarks = PlatformBookmarkService.Instance.BookmarkSearchTime(cameraId.ServerId, DateTime.Now.AddDays(-searchDays), searchDays * 24L * 60 * 60 * 1000 * 1000, 1000, kinds, cameraFqids, null, null);
            if (bookmarks.Count() > 0)
            {
                foreach (var bookmark in bookmarks)
                {
                    PlatformBookmarkService.Instance.BookmarkDelete(bookmark);
                }
            }
        }
    }
}
