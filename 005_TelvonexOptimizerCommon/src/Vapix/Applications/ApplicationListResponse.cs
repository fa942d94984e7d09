/*
 * Root of the list.cgi XML reply: the reply element, with each repeated application child
 * collected into ApplicationsList.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Vapix.Applications
{
    [Serializable]
    [XmlRoot("reply")]
    public class ApplicationListResponse
    {
        [XmlElement("application")]
        public List<ApplicationInfo> ApplicationsList { get; set; }
    }
}
