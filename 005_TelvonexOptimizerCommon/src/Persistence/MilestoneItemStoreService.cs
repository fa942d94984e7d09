using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using System.Xml;
using VideoOS.ConfigurationApi.ClientService;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Persistence
{
    /// <summary>
    /// C# verison of the Milestone example class:
    /// -    Item based instead of options 
    ///  
    /// Generic read/write of data model to the Milestone store
    /// The model must be serializable
    /// 
    /// <example>
    /// 
    /// var store = new MilestoneItemStoreService&lt;MyModel&gt;(myId);
    /// if (store.Exists)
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
    public class MilestoneItemStoreService<T> : IObjectStoreService<T>
    {
        private readonly Guid itemId;
        private readonly bool refreshDbOnLoad;

        // Store ID
        private readonly Guid storeId = new Guid("BCDB976F-038E-47D3-ADE0-59121FAF4FC8");

        // kind must be one of configured kinds, like the one used by example mip plugins
        private readonly Guid itemKind = new Guid("124390F5-E558-43B8-A3BA-30F276D7053D");

        // Pretty name of the item, need extension item pickers, but not item configuration
        private readonly string itemName = "OptimizerItem";

        // Reserved key, must match what the item configuration uses to display/configure the item state
        private readonly string propertyKey = "Data";
        
        // Serialize to ensure internal data contracts is serialized
        private DataContractSerializer serializer = new DataContractSerializer(typeof(T));

        public MilestoneItemStoreService(Guid itemId, bool refreshDbOnLoad = false) : this(itemId, null, refreshDbOnLoad)
        {
        }

        public MilestoneItemStoreService(Guid itemId, DataContractResolver resolver) : this(itemId, resolver, false)
        {
        }

        public MilestoneItemStoreService(Guid itemId, DataContractResolver resolver, bool refreshDbOnLoad)
        {
            this.itemId = itemId;
            if (resolver != null)
            {
                serializer = new DataContractSerializer(typeof(T), null, int.MaxValue, false, true,  null, resolver);
            }
            this.refreshDbOnLoad = refreshDbOnLoad;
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
            try
            {
                var sb = new StringBuilder();
                using (var writer = XmlWriter.Create(sb))
                {
                    serializer.WriteObject(writer, dataObject);
                    writer.Flush();
                    
                    string data = sb.ToString();                    
                    // Get stored item by id, may be null if item has never been stored .
                    Item item = Configuration.Instance.GetItemConfiguration(storeId, itemKind, itemId);
                    // Create item if not found
                    if (item == null)
                    {
                        item = new Item(CreateFqid(itemId), itemName);
                    }

                    item.Properties[propertyKey] = data;

                    // Save config to store 
                    // Will not work with smart client in offline mode or when logging out
                    Configuration.Instance.SaveItemConfiguration(storeId, item);
                }

                return true;
            }
            catch (MIPException e)
            {
                throw new MilestoneItemStoreServiceException("Could not save data: " + e.Message, e);
            }
        }

        /// <summary>
        /// Load configuration from item
        /// Returns true if loading a valid configuration, false otherwise
        /// </summary>
        /// <param name="dataObject"></param>
        /// <returns></returns>
        private bool TryLoad(out T dataObject)
        {
            try
            {
                return TryLoadItems(out dataObject);
            }
            catch (FaultException<UnauthorizedAccessFault> e)
            {
                throw new MilestoneItemStoreServiceException("Permissions denied", e);
            }
            catch (TypeLoadException e)
            {
                // Milestone VirtuosoVCA/Configuration api sometimes return invalid data 
                // TypeLoadException: Servicereferenser :: LoggableAttribute has invalid type name
                throw new MilestoneItemStoreServiceException($"Could not load data: {e.Message} (Error code: {e.HResult})", e);
            }
        }

        private bool TryLoadItems(out T dataObject)
        {
            try
            {
                // Note: This is a little bit exotic but needed when logging in to a system, without having closed the smart client, you may get outdated configuration data
                if (refreshDbOnLoad)
                {
                    // This may be a heavy operation so we configure this call to refresh the entire cache only for the provided named kind
                    Configuration.Instance.RefreshConfiguration(itemKind);
                }

                var item = Configuration.Instance.GetItemConfiguration(storeId, itemKind, itemId);
                return TryDeserializeItem(item, out dataObject);
            }
            catch (HttpRequestException e)
            {
                // SE for no route to host
                throw new MilestoneItemStoreServiceException("Could not load data: " + e.Message, e);
            }
            catch (System.Net.WebException e)
            {
                // SE for disconnect and no route to host
                throw new MilestoneItemStoreServiceException("Could not load data: " + e.Message, e);
            }
            catch (ServerFaultMIPException e)
            {
                string reason;
                if (e.InnerException is FaultException faultException)
                {
                    // Server side errors on the Configuration API
                    reason = $" (Error code: {faultException.Code.Name})";
                }
                else
                {
                    reason = $" (Error code: {e.HResult})";
                }

                throw new MilestoneItemStoreServiceException("Could not load data: " + e.Message + reason, e);
            }
            catch (CommunicationMIPException e)
            {
                string reason;
                if (e.InnerException is SocketException socket)
                {
                    // Mostly SE
                    reason = $" (Error code: {socket.SocketErrorCode})";
                }
                else if (e.InnerException is FaultException fault)
                {
                    reason = $" (Error code: {fault.Code.Name})";
                }
                else
                {
                    reason = $" (Error code: {e.HResult})";
                }

                throw new MilestoneItemStoreServiceException("Could not load data: " + e.Message + reason, e);
            }
            catch (SocketException e)
            {
                // No route to host SE
                throw new MilestoneItemStoreServiceException("Could not load data: " + e.Message, e);
            }
            catch (MIPException e)
            {
                throw new MilestoneItemStoreServiceException("Could not load data: " + e.Message, e);
            }
            catch (NullReferenceException e)
            {
                throw new MilestoneItemStoreServiceException($"Could not load data: {e.Message} (Error code: {e.HResult})", e);
            }
            catch (TimeoutException e)
            {
                throw new MilestoneItemStoreServiceException($"Could not load data: {e.Message} (Error code: {e.HResult})", e);
            }
            catch (ObjectDisposedException e)
            {
                throw new MilestoneItemStoreServiceException("Could not load data: " + e.Message
                + $" (Error code: {e.HResult}. Object name: {e.ObjectName})", e);
            }
            catch (Win32Exception e)
            {
                throw new MilestoneItemStoreServiceException($"Could not load data: {e.Message} (Error code: {e.HResult})", e);
            }
        }


        /// <summary>
        /// The item id of the stored configuration object
        /// </summary>
        private FQID CreateFqid(Guid id) => new FQID(Configuration.Instance.ServerFQID.ServerId, (Guid)default, id, FolderType.No, itemKind);        
        
        /// <summary>
        /// Deserialize the data from the item
        /// </summary>
        /// <param name="item"></param>
        /// <param name="dataObject"></param>
        /// <returns>The deserialized data object or default(T) if we get an empty string</returns>
        /// <exception cref="XmlException">Invalid data</exception>
        private bool TryDeserializeItem(Item item, out T dataObject)
        {
            dataObject = default(T);
            if (item?.Properties?.ContainsKey(propertyKey) == true)
            {
                using (var reader = XmlReader.Create(new StringReader(item.Properties[propertyKey])))
                {
                    dataObject = (T)serializer.ReadObject(reader);
                    if (dataObject != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }


    [Serializable]
    public class MilestoneItemStoreServiceException : Exception
    {
        public MilestoneItemStoreServiceException(string message, Exception innerException = null) : base(message, innerException)
        {

        }
    }
    
}
