using Telvonex.LoggerRegistryConfig;

namespace Telvonex.OptimizerCommon.Persistence
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Threading;
    using System.Xml;

    /// <summary>
    /// Saves and loads an object to and from an XML file.
    /// </summary>
    /// <typeparam name="T">The type of the object to save and load.</typeparam>
    public class XmlDataStore<T> : IDataStore<T>
    {
        private string file;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlDataStore{T}"/> class.
        /// </summary>
        /// <param name="file">The path to the XML file.</param>
        public XmlDataStore(string file)
        {
            this.file = file;
        }

        /// <summary>
        /// Reads an object from the store.
        /// </summary>
        /// <returns>The loaded object.</returns>
        public virtual T Load()
        {
            using (TextReader reader = this.OpenFile<StreamReader>())
            {
                XmlReader xmlReader = XmlReader.Create(reader);
                var serializer = new DataContractSerializer(typeof(T));
                return (T)serializer.ReadObject(xmlReader);
            }
        }

        /// <summary>
        /// Writes an object to the store.
        /// </summary>
        /// <param name="data">The object to write.</param>
        public virtual void Save(T data)
        {
            using (TextWriter writer = this.OpenFile<StreamWriter>())
            {
                XmlWriter xmlWriter = XmlWriter.Create(writer);
                var serializer = new DataContractSerializer(typeof(T));
                serializer.WriteObject(xmlWriter, data);
                xmlWriter.Flush();
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2200:RethrowToPreserveStackDetails", Justification = "Retrow fix")]
        private TStreamHandler OpenFile<TStreamHandler>()
        {
            DateTime startTime = System.DateTime.Now;
            TStreamHandler ioStream = default(TStreamHandler);
            while (ioStream == null)
            {
                try
                {
                    // CA2000 suppressed since it it resolved by wrapping in "using" statements above.
#pragma warning disable CA2000 // Dispose objects before losing scope
                    ioStream = (TStreamHandler)Activator.CreateInstance(typeof(TStreamHandler), this.file);
#pragma warning restore CA2000 // Dispose objects before losing scope
                }
                catch (Exception exception)
                {
                    // Unwrap inner exception if exception is invocation target exception
                    if (exception is System.Reflection.TargetInvocationException)
                    {
                        exception = exception.InnerException;
                    }

                    if (exception is IOException)
                    {
                        Log.Debug("Could not open file retry" + (uint)exception.HResult);
                        Thread.Sleep(200);
                        if (System.DateTime.Now - startTime > TimeSpan.FromSeconds(2))
                        {
                            throw exception;
                        }
                    }
                    else
                    {
                        Log.Error("Error opening file" + exception.Message);
                        throw exception;
                    }
                }
            }

            return ioStream;
        }
    }
}
