/*
 * Contract for bookmarks on a source's footage. It covers creating a bookmark for a time span with
 * text built from recording properties, building that text, and deleting every bookmark of a
 * source, which the developer cleanup does before hardware removal.
 */
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Recording;
using System;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.BodyWornCameraService.Persistence;
using VideoOS.Common.Proxy.Server.WCF;
using VideoOS.Platform;

namespace Telvonex.BodyWornCameraService.Management
{
    internal interface IBookmarkService
    {
        Task CreateBookmarkAsync(DateTime startTime, DateTime endTime, SourceId sourceId, PropertyCollection propertyCollection, CancellationToken ct = default(CancellationToken));
        Task DeleteAllBookmarksAsync(SourceId sourceId, CancellationToken ct = default(CancellationToken));
        string CreateBookmarkText(PropertyCollection propertyCollection);
    }
}
