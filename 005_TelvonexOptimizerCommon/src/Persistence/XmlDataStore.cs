using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;

using Telvonex.LoggerRegistryConfig;

namespace Telvonex.OptimizerCommon.Persistence
{
    /// <summary>
    /// Generic persistance and retrieval of an <see cref="ISerializable"/> data type <typparamref name="T"/>.
    /// </summary>
    public class XmlDataStore<T> : IDataStore<T>
    {
        private string file;

        public XmlDataStore(string file)
        {
            this.file = file;
        }

        /// <summary>
        /// Load the settings from the file.
        /// </summary>
        /// <returns>Loaded settings</returns>
        public virtual T Load()
        {
            // Read the file
            using (TextReader streamReader = OpenFile<StreamReader>())
            {
                XmlReader reader = XmlReader.Create(streamReader);
                var data = (T)new DataContractSerializer(typeof(T)).ReadObject(reader);

                (data as SignableContent)?.ValidateIntegrity();
                return data;
            }
        }

        /// <summary>
        /// Save the settings to the file.
        /// If the settings are not found they are created.
        /// </summary>
        /// <param name="data">The settings to save</param>
        public virtual void Save(T data)
        {
            // Sign the content if data supports it
            (data as SignableContent)?.Sign();

            // Write the file
            using (TextWriter writer = OpenFile<StreamWriter>())
            {
                XmlWriter xmlWriter = XmlWriter.Create(writer);
                new DataContractSerializer(typeof(T)).WriteObject(xmlWriter, data);
                xmlWriter.Flush();
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2200:RethrowToPreserveStackDetails", Justification = "Retrow fix")]
        private TStreamHandler OpenFile<TStreamHandler>()
        {
            DateTime start = DateTime.Now;
            TStreamHandler handler = default;

            while (handler == null)
            {
                try
                {
                    // handles both reader and writer
                    handler = (TStreamHandler)Activator.CreateInstance(typeof(TStreamHandler), file);
                }
                catch (Exception e)
                {
                    if (e is TargetInvocationException)
                    {
                        e = e.InnerException;
                    }
                    if (e is IOException)
                    {
                        Log.Debug("Could not open file retry" + (uint)e.HResult);

                        // For example the file was already open
                        // Sleep and try again
                        Thread.Sleep(200);
                        if (DateTime.Now - start > TimeSpan.FromSeconds(2))
                        {
                            throw e;
                        }
                    }
                    else
                    {
                        Log.Error("Error opening file" + e.Message);
                        throw e;
                    }
                }
            }

            return handler;
        }
    }
}
