using Telvonex.OptimizerCommon.Administration.MipSdk;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using VideoOS.ConfigurationAPI;

namespace Telvonex.OptimizerCommon.Util
{
    [Localizable(false)]
    public class FolderData : IComparable
    {
        internal FolderData(ConfigurationItem item, List<FolderData> folderList)
        {
            Name = item.DisplayName;
            ItemType = item.ItemType;
            string id = item.Properties.FirstOrDefault(c => c.Key == "Id").Value;
            Id = new Guid(id);
            ParentPath = item.ParentPath;

            if ((item.ParentPath).Equals("/CameraGroupFolder"))
            {
                PathName += Name;
                ParentId = Guid.Empty;
            }
            else
            {
                string[] deviceParentPath = item.ParentPath.Split('[', ']');  // "/CameraFolder[identifier]" => "CameraFolder", "identifier"
                string parentId = deviceParentPath[1];
                if (parentId != null)
                {
                    ParentId = new Guid(parentId);
                }

                PathName = folderList.Where(i => i.Id == ParentId).FirstOrDefault().PathName + "/";
                PathName += Name;
            }
        }

        public Guid ParentId { get; }

        public Guid Id { get; }

        public string Name { get; }

        public string ItemType { get; }

        public string ParentPath { get; }

        public string PathName { get; }

        public int CompareTo(object other)
        {
            if (!(other is FolderData otherFolder) || string.IsNullOrEmpty(otherFolder.Name))
            {
                return -1;
            }

            if (Name == null)
            {
                return 1;
            }

            return Name.CompareTo(otherFolder.Name);
        }
    }
}
