using System;
using System.Collections.Generic;

namespace Telvonex.OptimizerCommon.Util
{
    public class Folder : IEquatable<Folder>
    {
        public Folder(string name, string id = null, Folder parent = null, object userData = null)
        {
            Name = name;
            Id = id == null ? name : id;
            Parent = parent;
            UserData = userData;

            FolderList = new List<Folder>();
            DeviceList = new List<Device>();
        }

        public string Name { get; }

        public string Id { get; }

        public Folder Parent { get; }

        public bool IsLoaded { get; set; }

        public IEnumerable<Folder> FolderList { get; set; }

        public IEnumerable<Device> DeviceList { get; set; }

        public object UserData { get; private set; }

        public bool Equals(Folder folder)
        {
            return Id == folder?.Id;
        }

        public override bool Equals(object obj)
        {
            return obj is Folder && Equals((Folder)obj);
        }

        public override int GetHashCode()
        {
            return 2108858624 + EqualityComparer<string>.Default.GetHashCode(Id);
        }
    }
}
