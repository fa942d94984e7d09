using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.OptimizerCommon.Metadata.Source
{
    /// <summary>
    /// Reads the metadata of the devices of a search and hands each packet on.
    /// </summary>
    public interface IMetadataReader
    {
        event EventHandler<MetadataEventArgs> OnMetadata;

        SearchedRangeCollection SearchedRanges { get; }

        Task<SearchedRangeCollection> StartAsync(SearchParameters searchParameters, CancellationToken ct = default);
    }
}
