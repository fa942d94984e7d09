/*
 * Persists one data-contract-serialized object of type T as an options configuration entry keyed
 * by a GUID, either shared or private to the current user. Save serializes T to XML, takes the
 * root element and hands it to the configuration. Load reads the options node back through an
 * XmlNodeReader, or builds a new T with its parameterless constructor when nothing usable is
 * stored. Every read goes through TryLoad, which requires the application to be logged on and
 * throws otherwise, so Exists checks the logon state first.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

using Telvonex.LoggerRegistryConfig;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Persistence
{
    /// <summary>
    /// Generic read/write of data model to the Milestone store.
    /// The model must be serializable.
    /// 
    /// <example>
    /// 
    /// var store = new MilestoneObjectStoreService&lt;MyModel&gt;(myId);
    /// if (store.Exists())
    /// {
    ///     MyModel myModel = store.Load();
    ///    
    ///     // Modify
    ///     myModel.Name = "new Name";
    ///
    ///     store.save(myModel);
    /// }
    /// </example>
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Localizable(false)]
    public class MilestoneObjectStoreService<T> : IObjectStoreService<T>
    {
        private readonly Guid id;
        private readonly bool userPrivate;
        private readonly string name;

        /// <summary>
        /// Test property which can switch off debug logs of store read/writes
        /// </summary>
        public bool DebugLogging { get; set; } = true;

        /// <summary>
        /// name is only used in log text; a null or empty name falls back to the GUID string.
        /// </summary>
        public MilestoneObjectStoreService(Guid id, bool userPrivate = false, string name = null)
        {
            this.id = id;
            this.userPrivate = userPrivate;
            this.name = string.IsNullOrEmpty(name) ? id.ToString() : name;
        }

        /// <summary>
        /// Returns false if the store can not be accessed
        /// </summary>
        public virtual bool Exists
        {
            get
            {
                // The logon check comes first so that a logged-out client gets false here instead
                // of the exception TryLoad throws.
                return EnvironmentManager.Instance.ApplicationLoggedOn && TryLoad(out _, out _);
            }
        }

        /// <inheritdoc cref="IObjectStoreService{T}.Load" />
        public virtual T Load()
        {
            var timer = Stopwatch.StartNew();
            if (TryLoad(out T dataObject, out int size))
            {
                LogDebug("MilestoneObjectStoreService: Successfully read object " +
                         $"({name}, LoggedOn: {EnvironmentManager.Instance.ApplicationLoggedOn}, " +
                         $"Size: {size})");
            }
            else
            {
                LogDebug("MilestoneObjectStoreService: Created new data object " + 
                         $"({name}, LoggedOn: {EnvironmentManager.Instance.ApplicationLoggedOn})");
                // Nothing is stored, or the stored XML deserialized to null, so the caller gets a
                // fresh T; this needs a public parameterless constructor, and nothing is written
                // back until Save is called.
                dataObject = (T)Activator.CreateInstance(typeof(T));
            }

            // The slow-load warning is not gated by DebugLogging, so it is logged even for stores
            // that turn debug logging off.
            if (timer.Elapsed > TimeSpan.FromSeconds(1))
            {
                Log.Warn("MilestoneObjectStoreService(" + name + "): " + $"Load took very long time ({timer.Elapsed.TotalSeconds} sec)");
            }
            
            return dataObject;
        }

        public virtual bool Save(T dataObject)
        {
            var serializer = new DataContractSerializer(typeof(T));
            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb))
            {
                serializer.WriteObject(writer, dataObject);
                writer.Flush();

                var xmlDoc = new XmlDocument();
                // The serialized text is parsed into a document so its root element can be passed
                // on; FindFirstElement skips the writer's XML declaration and any other
                // non-element nodes.
                xmlDoc.LoadXml(sb.ToString());

                var options = FindFirstElement(xmlDoc);
                Configuration.Instance.SaveOptionsConfiguration(id, userPrivate, options);
                
                LogDebug("MilestoneObjectStoreService: Successfully wrote object " +
                         $"({name}, LoggedOn: {EnvironmentManager.Instance.ApplicationLoggedOn}, " +
                         $"Size: {options.OuterXml.Length})");
            }

            return true;
        }

        private bool TryLoad(out T dataObject, out int size)
        {
            if (!EnvironmentManager.Instance.ApplicationLoggedOn)
            {
                // Not logged in we will get exceptions from configuration API, this is either a bug or loading data in logged out mode
                // e.g. export or old backup 
                throw new Exception("Data not available from storage when logged out");
            }
            dataObject = (T)default;
            var optionData = Configuration.Instance.GetOptionsConfiguration(id, userPrivate);
            // A missing node or an empty OuterXml counts as not stored, and size is then reported
            // as 0.
            if (!string.IsNullOrEmpty(optionData?.OuterXml))
            {
                var serializer = new DataContractSerializer(typeof(T));
                using (var reader = new XmlNodeReader(optionData))
                {
                    dataObject = (T)serializer.ReadObject(reader);
                    if (dataObject != null)
                    {
                        // size is the character count of the stored XML and is used only in log
                        // text.
                        size = optionData.OuterXml.Length;
                        return true;
                    }
                }
            }

            size = 0;
            return false;
        }

        private XmlElement FindFirstElement(XmlNode node)
        {
            // An XmlDocument is not an XmlElement, so for Save's document the loop below returns
            // the document element.
            if (node is XmlElement e)
            {
                return e;
            }

            // Ignore all whitespace and comments
            foreach (var child in node.ChildNodes)
            {
                if (child is XmlElement visit && visit.NodeType == XmlNodeType.Element)
                {
                    return visit;
                }
            }

            // Reached only when the node has no element child.
            throw new Exception("Could not find XML root element");
        }


        private void LogDebug(string text)
        {
            if(DebugLogging)
            {
                Log.Debug(text);
            }
        }
    }
}
