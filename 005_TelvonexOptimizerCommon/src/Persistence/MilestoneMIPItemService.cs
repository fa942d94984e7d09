using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml;
using VideoOS.ConfigurationApi.ClientService;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;

using Telvonex.ApplicationTracking;

namespace Telvonex.OptimizerCommon.Persistence
{
    /// <summary>
    /// Read only - private data from Optimizer in store Server Configuration
    /// XML deserialize from node MIPOption, Properties, node "Data", "Binary" with value child
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class MilestoneMIPItemService<T> : IObjectStoreService<T>
    {
        
        private readonly ServerId serverId;
        private readonly Guid itemId;

        public MilestoneMIPItemService(Guid itemId, ServerId serverId)
        {
            this.itemId = itemId;
            this.serverId = serverId;
        }

        public virtual bool Exists
        {
            get
            {
                return TryLoad(out _);
            }
        }

        /// <inheritdoc cref="IObjectStoreService{T}.Load" />
        public virtual T Load()
        {
            if (TryLoad(out T dataObject))
            {
                return dataObject;
            }

            // Create new
            return (T)Activator.CreateInstance(typeof(T));
        }

        public virtual bool Save(T dataObject)
        {
            throw new NotSupportedException("The store is read only");
        }

        /// <summary>
        /// Load configuration from item
        /// Returns true if loading a valid configuration, false otherwise
        /// </summary>
        /// <param name="dataObject"></param>
        /// <returns></returns>
        private bool TryLoad(out T dataObject)
        {
            dataObject = (T)default;
            try
            {
                var folder = new MIPKindFolder(serverId);
                var optionsproperties = folder.GetMipOptionProperties(itemId);
                if (optionsproperties != null)
                {
                    return TryDeserializeItem(optionsproperties.PropertiesXml, out dataObject);
                }
            }
            catch (FaultException<ArgumentExceptionFault> e)
            {
                Tracker.Instance.TrackError("Argument Error in MilestoneMIPItemService", e, $"ServerID = {serverId?.Id}");
            }

            return false;
        }

        /// <summary>
        /// Deserialize the data from the item
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dataObject"></param>
        /// <returns>The deserialized data object or default(T) if we get an empty string</returns>
        /// <exception cref="XmlException">Invalid data</exception>
        private bool TryDeserializeItem(string data, out T dataObject)
        {
            dataObject = (T)default;
            using (var reader = XmlReader.Create(new StringReader(data)))
            {
                var serializer = new DataContractSerializer(typeof(T));
                dataObject = (T)serializer.ReadObject(reader);
                if (dataObject != null)
                {
                    return true;
                }
            }

            return false;
        }


      
    }
}
