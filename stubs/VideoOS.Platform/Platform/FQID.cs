// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;

namespace VideoOS.Platform
{
    [Serializable]
    public class FQID
    {
        public FQID()
        {
        }

        public FQID(ServerId serverId, Guid parentId, Guid objectId, FolderType folderType, Guid kind)
        {
            ServerId = serverId;
            ParentId = parentId;
            ObjectId = objectId;
            FolderType = folderType;
            Kind = kind;
        }

        public ServerId ServerId { get; set; }
        public Guid ParentId { get; set; }
        public Guid ObjectId { get; set; }
        public FolderType FolderType { get; set; }
        public Guid Kind { get; set; }

        public override bool Equals(object obj) =>
            obj is FQID other && other.ObjectId == ObjectId && other.Kind == Kind && Equals(other.ServerId, ServerId);

        public override int GetHashCode() => ObjectId.GetHashCode() ^ Kind.GetHashCode();

        public override string ToString() => $"{Kind}:{ObjectId}";
    }
}
