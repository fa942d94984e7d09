// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;

namespace VideoOS.Platform
{
    [Serializable]
    public class ServerId
    {
        public ServerId(string serverType, string serverHostname, int serverport, Guid id)
        {
            ServerType = serverType;
            ServerHostname = serverHostname;
            Serverport = serverport;
            Id = id;
        }

        public string ServerType { get; }
        public string ServerHostname { get; }
        public int Serverport { get; }
        public Guid Id { get; }
        public Uri Uri => new UriBuilder("http", ServerHostname, Serverport == 0 ? 80 : Serverport).Uri;

        public override bool Equals(object obj) => obj is ServerId other && other.Id == Id;
        public override int GetHashCode() => Id.GetHashCode();
    }
}
