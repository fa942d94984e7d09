/*
 * Stores one object of type T as XML in the platform's options configuration under a fixed Guid,
 * optionally private to the current user. Save serializes with DataContractSerializer and writes
 * the root element; Load and Exists read it back through TryLoad. Reading requires a logged-on
 * application. TryLoad throws when logged out, Exists checks logon first and returns false, and
 * Load falls back to a new T when nothing is stored.
 */
using Telvonex.LoggerRegistryConfig;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Persistence
{
    [Localizable(false)]
    internal class MilestoneObjectStoreService<T> : IObjectStoreService<T>
    {
        /// <summary>
        /// Controls only whether LogDebug writes anything; subclasses may turn it off.
        /// </summary>
        public bool DebugLogging { get; set; } = true;

        private readonly Guid id;
        private readonly bool userPrivate;
        /// <summary>
        /// Used only in log text; when the given name is null or empty it defaults to the Guid's
        /// string form.
        /// </summary>
        private readonly string name;

        public MilestoneObjectStoreService(Guid id, bool userPrivate = false, string name = null)
        {
            this.id = id;
            this.userPrivate = userPrivate;
            this.name = string.IsNullOrEmpty(name) ? id.ToString() : name;
        }

        /// <summary>
        /// Checking logon first avoids the exception that TryLoad throws when logged out.
        /// </summary>
        public virtual bool Exists => EnvironmentManager.Instance.ApplicationLoggedOn && TryLoad(out _, out _);

        /// <summary>
        /// Throws when logged out. When no stored object exists, T needs a public parameterless
        /// constructor for the fallback instance.
        /// </summary>
        public virtual T Load()
        {
            if (TryLoad(out T dataObject, out int size))
            {
                LogDebug($"MilestoneObjectStoreService: Successfully read object ({name}, LoggedOn: {EnvironmentManager.Instance.ApplicationLoggedOn}, " +
                    $"Size: {size})");
                return dataObject;
            }

            LogDebug($"MilestoneObjectStoreService: Created new data object ({name}, LoggedOn: {EnvironmentManager.Instance.ApplicationLoggedOn})");
            return (T)Activator.CreateInstance(typeof(T));
        }

        /// <summary>
        /// Returns true once it completes; serialization and storage errors propagate as
        /// exceptions.
        /// </summary>
        public virtual bool Save(T dataObject)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));

            StringBuilder builder = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(builder))
            {
                serializer.WriteObject(writer, dataObject);
                writer.Flush();

                XmlDocument xmlDocument = new XmlDocument();
                // Re-parsing the serialized text gives a node tree. The document node itself is
                // not an element, so FindFirstElement picks the root element and skips the XML
                // declaration.
                xmlDocument.LoadXml(builder.ToString());
                XmlNode node = FindFirstElement(xmlDocument);

                Configuration.Instance.SaveOptionsConfiguration(id, userPrivate, node);
                LogDebug($"MilestoneObjectStoreService: Successfully wrote object ({name}, LoggedOn: {EnvironmentManager.Instance.ApplicationLoggedOn}, " +
                    $"Size: {node.OuterXml.Length})");
            }

            return true;
        }

        /// <summary>
        /// Returns false when nothing is stored or when the stored XML deserializes to null. size
        /// is the length of the stored XML in characters.
        /// </summary>
        private bool TryLoad(out T dataObject, out int size)
        {
            if (!EnvironmentManager.Instance.ApplicationLoggedOn)
            {
                throw new Exception("Data not available from storage when logged out");
            }

            dataObject = default;
            XmlNode node = Configuration.Instance.GetOptionsConfiguration(id, userPrivate);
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

        /// <summary>
        /// Returns the node itself if it is an element, otherwise its first element child; deeper
        /// descendants are not searched.
        /// </summary>
        private XmlElement FindFirstElement(XmlNode node)
        {
            if (node is XmlElement element)
            {
                return element;
            }

            foreach (var childNode in node.ChildNodes)
            {
                XmlElement childElement = childNode as XmlElement;
                if (childElement != null && childElement.NodeType == XmlNodeType.Element)
                {
                    return childElement;
                }
            }

            throw new Exception("Could not find XML root element");
        }
        
        private void LogDebug(string text)
        {
            if (DebugLogging)
            {
                Log.Debug(text);
            }
        }
    }
}
