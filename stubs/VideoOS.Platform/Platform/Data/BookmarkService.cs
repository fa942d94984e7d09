// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
using System;
using System.Collections.Generic;
using System.Linq;

namespace VideoOS.Platform.Data
{
    /// <summary>The site's bookmarks, kept in memory by the stand-in.</summary>
    public class BookmarkService
    {
        /// <summary>
        /// Keeps bookmarks in one in-memory list owned by the single instance, locking it for every
        /// call; update and delete match entries by the object id of the bookmark FQID, and
        /// searches filter by begin time, device and text, then sort by begin time.
        /// </summary>
        private readonly List<Bookmark> bookmarks = new List<Bookmark>();

        private BookmarkService()
        {
        }

        public static BookmarkService Instance { get; } = new BookmarkService();

        public Bookmark BookmarkCreate(FQID deviceFqid, DateTime timeBegin, DateTime timeTrigged, DateTime timeEnd, string reference, string header, string description)
        {
            var fqid = new FQID(deviceFqid.ServerId, deviceFqid.ObjectId, Guid.NewGuid(), FolderType.No, Guid.Empty);
            var bookmark = new Bookmark(fqid, deviceFqid)
            {
                TimeBegin = timeBegin,
                TimeTrigged = timeTrigged,
                TimeEnd = timeEnd,
                Reference = reference ?? Guid.NewGuid().ToString(),
                Header = header,
                Description = description
            };
            lock (bookmarks)
            {
                bookmarks.Add(bookmark);
            }

            return bookmark;
        }

        public void BookmarkUpdate(Bookmark bookmark)
        {
            lock (bookmarks)
            {
                var index = bookmarks.FindIndex(b => b.BookmarkFQID.ObjectId == bookmark.BookmarkFQID.ObjectId);
                if (index < 0)
                {
                    throw new PathNotFoundMIPException("No bookmark " + bookmark.BookmarkFQID.ObjectId);
                }

                bookmarks[index] = bookmark;
            }
        }

        public void BookmarkDelete(Bookmark bookmark)
        {
            lock (bookmarks)
            {
                bookmarks.RemoveAll(b => b.BookmarkFQID.ObjectId == bookmark.BookmarkFQID.ObjectId);
            }
        }

        /// <summary>Bookmarks of the devices that begin in [startTime, startTime + timeSpanMicroseconds], oldest first.</summary>
        public Bookmark[] BookmarkSearchTime(ServerId serverId, DateTime startTime, long timeSpanMicroseconds, int count, Guid[] kinds, FQID[] devices, string[] users, string searchText)
        {
            var end = startTime.AddTicks(timeSpanMicroseconds * 10);
            lock (bookmarks)
            {
                return bookmarks
                    .Where(b => b.TimeBegin >= startTime && b.TimeBegin <= end)
                    .Where(b => devices == null || devices.Any(d => d.ObjectId == b.GetDeviceFQID.ObjectId))
                    .Where(b => string.IsNullOrEmpty(searchText) || (b.Header + b.Description).Contains(searchText))
                    .OrderBy(b => b.TimeBegin)
                    .Take(count)
                    .ToArray();
            }
        }
    }
}
