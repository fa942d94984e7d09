namespace Telvonex.OptimizerCommon.Util
{
    /// <summary>
    /// Interface for a service that can be used to store small amount of data. 
    /// This service represents an in-memory object store.
    /// It is in-memory as it is only available at run-time, and when the VMS is stopped the service is destroyed.
    /// </summary>
    internal interface IRegistryService
    {
        /// <summary>
        /// Read a string value from registry
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="defaultValue">Default value if name is not found in registry</param>
        /// <param name="isUserSpecific">True if name is for specific user</param>
        /// <returns>The string value</returns>
        string ReadString(string name, string defaultValue, bool isUserSpecific = false);

        /// <summary>
        /// Write a name-value string pair to registry
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="value">Value</param>
        /// <param name="isUserSpecific">True if name is for specific user</param>
        void WriteString(string name, string value, bool isUserSpecific = false);

        /// <summary>
        /// Read a boolean value from registry
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="defaultValue">Default value if name is not found in registry</param>
        /// <param name="isUserSpecific">True if name is for specific user</param>
        /// <returns>The boolean value</returns>
        bool ReadBool(string name, bool defaultValue, bool isUserSpecific = false);

        /// <summary>
        /// Write a name-value pair to registry where the value is a boolean
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="boolean">Boolean value</param>
        /// <param name="isUserSpecific">True if name is for specific user</param>
        void WriteBool(string name, bool boolean, bool isUserSpecific = false);

        /// <summary>
        /// Delete name-value pair from registry
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="isUserSpecific">True if name is for specific user</param>
        void DeleteValue(string name, bool isUserSpecific = false);
    }
}
