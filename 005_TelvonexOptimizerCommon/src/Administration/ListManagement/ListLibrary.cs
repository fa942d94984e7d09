/*
 * Holds everything that is loaded and saved as one unit. The list service reads it, changes its
 * lists and writes it back whole.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telvonex.OptimizerCommon.Persistence;

namespace Telvonex.OptimizerCommon.Administration.ListManagement
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/CameraAssistantExtension.ListManagement")]
    internal class ListLibrary<T> where T : ListElement
    {
        /// <summary>
        /// Null in older stored data. LoadLibrary then treats it as 1.0 when lists exist, or as the
        /// client's current version when there are none.
        /// </summary>
        [DataMember]
        public Version Version { get; set; }

        [DataMember]
        public bool RequiresRestart { get; set; } = true;

        [DataMember]
        public List<SynchronizableList<T>> Lists { get; set; } = new List<SynchronizableList<T>>();
    }
}
