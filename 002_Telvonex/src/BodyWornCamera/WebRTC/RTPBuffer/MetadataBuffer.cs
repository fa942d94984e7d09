/*
 * Keeps a bounded first-in, first-out queue of metadata entries, shared between threads through
 * one lock. After construction or a NewSession call, the next added entry is flagged as starting a
 * new session.
 */
using System;
using System.Collections.Generic;

namespace Telvonex.BodyWornCamera.WebRTC.RTPBuffer
{
    public class MetadataBuffer
    {
        readonly List<Metadata> metadataBuffer;
        int maxBufferSize;
        bool newSession;
        readonly object metadataDataLock = new object();

        public MetadataBuffer(int maxBufferSize)
        {
            this.newSession = true;
            this.maxBufferSize = maxBufferSize;
            this.metadataBuffer = new List<Metadata>();
        }

        public void NewSession()
        {
            lock (this.metadataDataLock)
            {
                this.newSession = true;
            }
        }
        
        public void AddMetadata(DateTime utcTime, string metadata, string targetId)
        {
            lock (this.metadataDataLock)
            {
                // When the buffer is full, the oldest entry is dropped to make room, so adding
                // never blocks.
                if (this.metadataBuffer.Count >= this.maxBufferSize)
                {
                    this.metadataBuffer.RemoveAt(0);
                }

                this.metadataBuffer.Add(new Metadata(utcTime, metadata, targetId, this.newSession));
                // The flag is cleared after use so only the first entry of a session carries it.
                this.newSession = false;
            }
        }

        /// <summary>
        /// Removes and returns the oldest entry without waiting, or returns null when the buffer is
        /// empty.
        /// </summary>
        public Metadata GetMetadata()
        {
            lock (this.metadataDataLock)
            {
                if (this.metadataBuffer.Count > 0)
                {
                    var metadata = this.metadataBuffer[0];
                    this.metadataBuffer.RemoveAt(0);
                    return metadata;
                }

                return null;
            }
        }
    }
}
