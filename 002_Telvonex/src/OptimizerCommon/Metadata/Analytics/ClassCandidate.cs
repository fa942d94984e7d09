namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    using System.Xml.Serialization;

    public class ClassCandidate
    {
        public ClassCandidate()
            : this(ClassType.Other)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ClassCandidate"/> class.
        /// </summary>
        /// <param name="type">The class type.</param>
        public ClassCandidate(ClassType type)
        {
            this.ClassType = type;
        }

        [XmlElement("Type")]
        public ClassType ClassType { get; set; }

        public float Likelihood { get; set; }
    }
}
