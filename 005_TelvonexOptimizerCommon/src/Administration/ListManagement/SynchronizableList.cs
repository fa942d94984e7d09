/*
 * A named list of elements plus the devices it is pushed to. Two lists are equal when their Ids
 * match, so cache and store lookups match by Id. Comparing with null or with another type gives
 * false, because the null-conditional yields a null Guid? that never equals Id.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Telvonex.OptimizerCommon.Administration.ListManagement.LicensePlate;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Administration.ListManagement
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/CameraAssistantExtension.ListManagement")]
    [KnownType(typeof(LicensePlateList))]
    public class SynchronizableList<T> where T : ListElement
    {
        [DataMember]
        public Guid Id { get; set; }
        
        public override bool Equals(object obj)
        {
            return (obj as SynchronizableList<T>)?.Id == Id;
        }

        public override int GetHashCode()
        {
            return 2108858624 + Id.GetHashCode();
        }

        [DataMember]
        public string Name { get; set; } = string.Empty;

        [DataMember]
        public List<T> Elements { get; set; } = new List<T>();

        /// <summary>
        /// Only read during the one-time migration, which turns each role id into edit and read
        /// permissions on the list.
        /// </summary>
        [Obsolete("UserRoleIds is deprecated")]
        [DataMember]
        public List<string> UserRoleIds { get; set; } = new List<string>();
        
        [DataMember]
        public List<FQID> Devices { get; set; } = new List<FQID>();
        
        /// <summary>
        /// The service clears this when a sync to one of the list's devices fails, or when a list
        /// sharing a device is deleted.
        /// </summary>
        [DataMember]
        public bool IsSynchronized { get; set; } = true;
    }
}
