using System;

namespace Telvonex.OptimizerCommon.Metadata.Source
{
    public class SearchCompletedEventArgs : EventArgs
    {
        public SearchCompletedEventArgs(bool completed, SearchedRangeCollection searchedRanges)
        {
            Completed = completed;
            SearchedRanges = searchedRanges;
        }

        /// <summary>
        /// False when the search was cancelled or failed before it covered its ranges.
        /// </summary>
        public bool Completed { get; }

        public SearchedRangeCollection SearchedRanges { get; }
    }
}
