using System;
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    /// <summary>
    /// Class to represent strings with an associated likelihood value
    /// </summary>
    /// <typeparam name="T">Type of string</typeparam>
    public class StringLikelihood<T>
    {
        /// <summary>
        /// Value of string. This is what is serialized to XML
        /// </summary>
        [XmlText]
        public string Text { get; set; }

        /// <summary>
        /// Name of string without likelihood
        /// </summary>
        [XmlIgnore]
        public T Name
        {
            get
            {
                var en = Enum.GetValues(typeof(T));
                foreach (var v in en)
                {
                    if (v.ToString() == Text)
                    {
                        return (T) v;
                    }
                }

                return (T) en.GetValue(0);
            }
        }

        /// <summary>
        /// Likelihood value 
        /// </summary>
        [XmlAttribute(AttributeName = "Likelihood")]
        public float Likelihood { get; set; }
    }
}
