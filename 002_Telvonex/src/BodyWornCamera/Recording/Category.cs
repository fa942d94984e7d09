using System.Runtime.Serialization;

namespace Telvonex.BodyWornCamera.Recording
{
    /// <summary>
    /// A recording category the camera system defines (its id and name).
    /// </summary>
    [DataContract]
    public class Category
    {
        public Category(string id, string name)
        {
            Id = id;
            Name = name;
        }

        [DataMember]
        public string Id { get; private set; }

        [DataMember]
        public string Name { get; private set; }
    }
}
