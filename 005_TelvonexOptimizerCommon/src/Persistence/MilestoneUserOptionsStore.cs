/*
 * Persists one options object of type T as XML in the VideoOS platform's options configuration,
 * keyed by a store id and a private-or-shared flag. Options loads lazily and caches the result,
 * falling back to a new default T when nothing is stored. Save serializes the cached object with
 * XmlSerializer and writes its root element back. Exists also loads as a side effect, so a true
 * result leaves the options cached.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Persistence
{
    public class MilestoneUserOptionsStore<T> where T : class
    {
        private readonly Guid storeId;
        private readonly bool userPrivate;
        private T options;

        public MilestoneUserOptionsStore(Guid storeId, bool userPrivate)
        {
            this.storeId = storeId;
            this.userPrivate = userPrivate;
        }
        
        public virtual T Options
        {
            get
            {
                if (options == null)
                {
                    if (!TryLoad())
                    {
                        options = (T)Activator.CreateInstance(typeof(T));
                    }
                }

                return options;
            }
        }

        public bool Exists => options != null || TryLoad();

        public void Save()
        {
            // Save does nothing until Options or a successful Exists has filled the cache.
            if (options == null)
            {
                return;
            }

            var store = new StringWriter();
            var serializer = new XmlSerializer(typeof(T));
            serializer.Serialize(store, options);

            // The serializer output is re-parsed so that the XML declaration is skipped and only
            // the root element is passed to the configuration API.
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(store.ToString());

            var elementNode = xmlDoc.ChildNodes.Cast<XmlNode>().FirstOrDefault(c => c.NodeType == XmlNodeType.Element);
            if (elementNode == null)
            {
                throw new InvalidOperationException("No element node found");
            }

            Configuration.Instance.SaveOptionsConfiguration(storeId, userPrivate, elementNode);
        }

        private bool TryLoad()
        {
            var node = Configuration.Instance.GetOptionsConfiguration(storeId, userPrivate);
            // A missing node or empty XML counts as not stored and leaves options null.
            if (!string.IsNullOrEmpty(node?.OuterXml))
            {
                var serializer = new XmlSerializer(typeof(T));
                var stream = new StringReader(node.OuterXml);
                options = (T)serializer.Deserialize(stream);
                return options != null;
            }

            return false;
        }
    }
}
