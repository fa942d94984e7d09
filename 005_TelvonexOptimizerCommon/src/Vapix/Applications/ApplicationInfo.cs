/*
 * XmlSerializer target for one application element of the list.cgi reply, with each property
 * mapped to the attribute of the same name. License and Status are enums, so an attribute value
 * matching no enum member makes deserialization throw InvalidOperationException, which
 * ApplicationManagementService rewraps with an excerpt of the reply.
 */
using System;
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Vapix.Applications
{
    /// <summary>
    /// Information about one application in the XML document that is returned when calling
    /// list.cgi
    /// </summary>
    [Serializable]
    public class ApplicationInfo
    {
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "NiceName")]
        public string NiceName { get; set; }

        [XmlAttribute(AttributeName = "Vendor")]
        public string Vendor { get; set; }

        [XmlAttribute(AttributeName = "Version")]
        public string Version { get; set; }

        [XmlAttribute(AttributeName = "ApplicationID")]
        public string ApplicationID { get; set; }

        [XmlAttribute(AttributeName = "License")]
        public LicenseStatus License { get; set; }

        /// <summary>
        /// Kept as raw text; no date parsing is done here.
        /// </summary>
        [XmlAttribute(AttributeName = "LicenseExpirationDate")]
        public string LicenseExpirationDate { get; set; }

        [XmlAttribute(AttributeName = "Status")]
        public Status Status { get; set; }

        [XmlAttribute(AttributeName = "ConfigurationPage")]
        public string ConfigurationPage { get; set; }

        [XmlAttribute(AttributeName = "ValidationResult")]
        public string ValidationResult { get; set; }
    }
}
