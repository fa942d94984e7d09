using Telvonex.LoggerRegistryConfig;

namespace Telvonex.OptimizerCommon.Persistence
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Xml;
    using VideoOS.Platform;

    /// <summary>
    /// Provides methods for saving and restoring data objects from the Milestone storage server.
    /// </summary>
    /// <typeparam name="T">The data object type.</typeparam>
    [Localizable(false)]
    internal class MilestoneObjectStoreService<T> : IObjectStoreService<T>
    {
        private readonly Guid id;
        private readonly bool userPrivate;
        private readonly string name;
        public bool DebugLogging { get; set; } = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="MilestoneObjectStoreService{T}"/> class.
        /// </summary>
        /// <param name="id">The Guid identifying the stored data object.</param>
        /// <param name="userPrivate">true if the stored object is "private", false otherwise.</param>
        /// <param name="name">The name of the stored object (only used for debug logging purposes).</param>
        public MilestoneObjectStoreService(Guid id, bool userPrivate = false, string name = null)
        {
            this.id = id;
            this.userPrivate = userPrivate;
            this.name = string.IsNullOrEmpty(name) ? id.ToString() : name;
        }

        /// <summary>
        /// Gets a value indicating whether there is any data stored.
        /// </summary>
        public virtual bool Exists
        {
            get
            {
                return EnvironmentManager.Instance.ApplicationLoggedOn && this.TryLoad(out T _, out int _);
            }
        }

        /// <summary>
        /// Loads the data object from the storage server.
        /// </summary>
        /// <returns>The data object.</returns>
        public virtual T Load()
        {
            if (this.TryLoad(out T dataObject, out int size))
            {
                this.LogDebug(
                    "MilestoneObjectStoreService: Successfully read object " +
                    $"({this.name}, LoggedOn: {EnvironmentManager.Instance.ApplicationLoggedOn}, " +
                    $"Size: {size})");
                return dataObject;
            }

            this.LogDebug(
                "MilestoneObjectStoreService: Created new data object " +
                $"({this.name}, LoggedOn: {EnvironmentManager.Instance.ApplicationLoggedOn})");
            return (T)Activator.CreateInstance(typeof(T));
        }

        /// <summary>
        /// Save the data object to the storage server.
        /// </summary>
        /// <param name="dataObject">The data object to save.</param>
        /// <returns>True if saved successful.</returns>
        public virtual bool Save(T dataObject)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            StringBuilder xml = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(xml))
            {
                serializer.WriteObject(writer, dataObject);
                writer.Flush();
                XmlDocument document = new XmlDocument();
                document.LoadXml(xml.ToString());
                var node = this.FindFirstElement(document);
                Configuration.Instance.SaveOptionsConfiguration(
                    this.id,
                    this.userPrivate,
                    node);
                this.LogDebug(
                    "MilestoneObjectStoreService: Successfully wrote object " +
                    $"({this.name}, LoggedOn: {EnvironmentManager.Instance.ApplicationLoggedOn}, " +
                    $"Size: {node.OuterXml.Length})");
            }

            return true;
        }

        private bool TryLoad(out T dataObject, out int size)
        {
            if (!EnvironmentManager.Instance.ApplicationLoggedOn)
            {
                throw new Exception("Data not available from storage when logged out");
            }

            dataObject = default;
            XmlNode node = Configuration.Instance.GetOptionsConfiguration(this.id, this.userPrivate);
            if (node != null)
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(T));
                using (XmlNodeReader reader = new XmlNodeReader(node))
                {
                    dataObject = (T)serializer.ReadObject(reader);

                    if (dataObject != null)
                    {
                        size = node.OuterXml.Length;
                        return true;
                    }
                }
            }

            size = 0;
            return false;
        }

        private XmlElement FindFirstElement(XmlNode node)
        {
            if (node is XmlElement xmlElement)
            {
                return xmlElement;
            }

            foreach (var childNode in node.ChildNodes)
            {
                XmlElement element = childNode as XmlElement;
                if (element != null && element.NodeType == XmlNodeType.Element)
                {
                    return element;
                }
            }

            throw new Exception("Could not find XML root element");
        }

        private void LogDebug(string text)
        {
            if (this.DebugLogging)
            {
                Log.Debug(text);
            }
        }
    }
}
