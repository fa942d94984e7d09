// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform;
using VideoOS.Platform.StandIn;

namespace VideoOS.Common.Proxy.Server.WCF
{
    /// <summary>
    /// The management server's command service (marked data = evidence locks), kept in memory by the
    /// stand-in; calls need the token of the current login.
    /// </summary>
    public class ServerCommandServiceClient : IDisposable
    {
        private static readonly List<MarkedData> Store = new List<MarkedData>();

        /// <summary>
        /// The binding is ignored in this stub, and nothing connects to a server; a WCF client uses
        /// the binding to open its channel to the endpoint.
        /// </summary>
        public ServerCommandServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
        {
            Endpoint = remoteAddress;
        }

        public System.ServiceModel.EndpointAddress Endpoint { get; }

        public MarkedDataReference MarkedDataGetNewReference(string prefix, Guid[] deviceIds, bool unique)
        {
            return new MarkedDataReference { Reference = prefix + "-" + (Store.Count + 1), Unique = unique };
        }

        public Result MarkedDataCreate(string token, Guid id, Guid[] deviceIds, DateTime startTime, DateTime tagTime, DateTime endTime,
            string reference, string header, string description, int priority, bool useRetention, DateTime retentionExpire, RetentionOption retentionOption)
        {
            CheckToken(token);
            lock (Store)
            {
                Store.Add(new MarkedData
                {
                    Id = id, DeviceIds = deviceIds, StartTime = startTime, TagTime = tagTime, EndTime = endTime, Reference = reference,
                    Header = header, Description = description, Priority = priority, RetentionExpire = retentionExpire, RetentionOption = retentionOption
                });
            }

            return new Result { Status = ResultStatus.Success };
        }

        /// <summary>Marked data on any of the devices; a time pair left at DateTime.MinValue does not filter.</summary>
        public MarkedData[] MarkedDataSearch(string token, Guid[] deviceIds, string text, Guid[] users,
            DateTime createdFrom, DateTime createdTo, DateTime startFrom, DateTime startTo, DateTime endFrom, DateTime endTo,
            DateTime tagFrom, DateTime tagTo, int pageIndex, int pageSize, SortOrderOption sortOrder, bool includeRetention)
        {
            CheckToken(token);
            bool In(DateTime value, DateTime from, DateTime to) =>
                (from == DateTime.MinValue.ToUniversalTime() || value >= from) && (to == DateTime.MinValue.ToUniversalTime() || value <= to);
            lock (Store)
            {
                var found = Store.Where(m => deviceIds == null || m.DeviceIds.Intersect(deviceIds).Any())
                    .Where(m => In(m.StartTime, startFrom, startTo) && In(m.EndTime, endFrom, endTo) && In(m.TagTime, tagFrom, tagTo));
                found = sortOrder == SortOrderOption.Descending ? found.OrderByDescending(m => m.StartTime) : found.OrderBy(m => m.StartTime);
                return found.Skip(pageIndex * pageSize).Take(pageSize).ToArray();
            }
        }

        public void MarkedDataDelete(string token, Guid[] ids)
        {
            CheckToken(token);
            lock (Store)
            {
                Store.RemoveAll(m => ids.Contains(m.Id));
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub, whereas a WCF ClientBase closes or aborts its channel
        /// when disposed.
        /// </summary>
        public void Dispose()
        {
        }

        private static void CheckToken(string token)
        {
            if (VmsSite.Current == null || VmsSite.Current.Token != token)
            {
                throw new NotAuthorizedMIPException("Invalid token");
            }
        }
    }
}
