using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    /// <summary>
    /// Finds the video objects of a search and reports them as they are found.
    /// </summary>
    public interface IVideoObjectSource
    {
        event EventHandler<VideoObjectsFoundEventArgs> OnObjectsFound;

        Task<SearchReport> StartAsync(SearchParameters searchParameters, CancellationToken ct = default);
    }
}
