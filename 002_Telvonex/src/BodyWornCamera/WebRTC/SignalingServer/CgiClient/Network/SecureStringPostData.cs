/*
 * Builds request body bytes from a queue of secure strings, encoding them in order into one cached
 * buffer. GetDataBuffer fixes the encoding and fills the buffer once; later calls return the same
 * array until ReleaseDataBuffer zeroes it and clears the encoding. Disposing disposes every queued
 * secure string, including ones handed in by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.CgiClient.Network
{
    internal class SecureStringPostData : IPostData, IDisposable
    {
        /// <summary>
        /// Strings are concatenated in the order they were appended.
        /// </summary>
        readonly Queue<SecureString> secureStringList;
        Encoding encoding;
        byte[] dataBuffer;

        public SecureStringPostData()
        {
            this.secureStringList = new Queue<SecureString>();
        }

        /// <summary>
        /// Append an xml SecureString to the post data
        /// </summary>
        /// <param name="data"></param>
        public void AppendData(string data)
        {
            this.secureStringList.Enqueue(this.CreateSecureString(data));
        }

        /// <summary>
        /// Append an xml SecureString to the post data
        /// </summary>
        /// <param name="data"></param>
        public void AppendData(SecureString data)
        {
            // The passed string is queued without a copy and is disposed along with this instance.
            this.secureStringList.Enqueue(data);
        }

        /// <summary>
        /// Get the ASCII or UTF8 encoded post data
        /// </summary>
        /// <returns></returns>
        public byte[] GetDataBuffer(Encoding encoding)
        {
            // The first call fixes the encoding. Asking for a different encoding before
            // ReleaseDataBuffer throws, because the cached bytes were made with the first one.
            if (this.encoding == null)
                this.encoding = encoding;
            else if (this.encoding != encoding)
                throw new ArgumentException("Cannot change encoding before buffer is released");

            this.encoding = encoding;

            // Data appended after the buffer is built is not included until the buffer is released
            // and rebuilt.
            if (this.dataBuffer != null)
                return this.dataBuffer;

            // The buffer is sized at one byte per character, summed over all strings.
            this.dataBuffer = new byte[this.secureStringList.Sum(d => d.Length)];

            var offset = 0;

            foreach (var secureString in this.secureStringList)
            {
                var unmanagedString = IntPtr.Zero;

                try
                {
                    // The secure content is copied to unmanaged memory only long enough to encode
                    // it. The finally block zeroes and frees that memory even when encoding
                    // throws.
                    unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(secureString);

                    var encodedString = this.encoding.GetBytes(Marshal.PtrToStringUni(unmanagedString));

                    encodedString.CopyTo(this.dataBuffer, offset);

                    offset += encodedString.Length;
                }
                finally
                {
                    if (unmanagedString != IntPtr.Zero)
                        Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
                }
            }

            return this.dataBuffer;
        }


        public void ReleaseDataBuffer()
        {
            if (this.dataBuffer != null)
            {
                // Bytes are overwritten with zeros before the reference is dropped, so the plain
                // text does not linger in this array.
                for (var i = 0; i < this.dataBuffer.Length; i++)
                    this.dataBuffer[i] = 0;

                this.dataBuffer = null;
            }

            // Clearing the encoding lets the next GetDataBuffer call use a different one.
            this.encoding = null;
        }

        #region IDisposable Support
        bool disposedValue;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    // The cached byte buffer is not touched here; only ReleaseDataBuffer clears
                    // it.
                    foreach (var secureString in this.secureStringList)
                        secureString.Dispose();
                }

                disposedValue = true;
            }
        }
        #endregion


        /// <summary>
        /// Convert a string to a secure string.
        /// </summary>
        /// <param name="str"></param>
        /// <returns>SecureString</returns>
        SecureString CreateSecureString(string str)
        {
            var secureString = new SecureString();

            // Null or empty input yields an empty secure string.
            if (!string.IsNullOrEmpty(str))
                str.ToCharArray().ToList().ForEach(secureString.AppendChar);

            return secureString;
        }
    }
}
