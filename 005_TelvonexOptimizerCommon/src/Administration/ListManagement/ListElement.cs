/*
 * Base type for entries in synchronizable lists. Identity is the Id alone: Equals and GetHashCode
 * both use only Id, so list lookups, IndexOf, Remove and Except match elements by Id even when
 * their content differs. Each new instance gets a fresh Id and the current UTC time. The list
 * service compares LastChanged values when it merges edits.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Telvonex.OptimizerCommon.Administration.ListManagement.LicensePlate;
using LicensePlateElement = Telvonex.OptimizerCommon.Administration.ListManagement.LicensePlate.LicensePlateElement;

namespace Telvonex.OptimizerCommon.Administration.ListManagement
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/CameraAssistantExtension.ListManagement")]
    [KnownType(typeof(LicensePlateElement))]
    public abstract class ListElement : IEquatable<ListElement>
    {
        [DataMember]
        public Guid Id { get; set; }
        
        [DataMember]
        public DateTime LastChanged { get; set; }

        [Browsable(false)]
        public abstract Version CurrentVersion { get; }

        public ListElement()
        {
            Id = Guid.NewGuid();
            LastChanged = DateTime.UtcNow;
        }

        public virtual bool Equals(ListElement other)
        {
            return other != null && other.Id == Id;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ListElement);
        }

        public override int GetHashCode()
        {
            return 2108858624 + Id.GetHashCode();
        }
    }
}
