/*
 * Forwards messages to the static Log at the same level, with a fixed prefix and a colon in front.
 * WebRTCConnection uses the camera target id as the prefix, so "Restart WebRTC" is logged as
 * "<target id>: Restart WebRTC".
 */
using Telvonex.LoggerRegistryConfig;
using System;

namespace Telvonex.BodyWornCamera.WebRTC
{
    public class WebRtcLog
    {
        private string logPrefix;
        public WebRtcLog(string prefix)
        {
            this.logPrefix = prefix;
        }

        public void Info(string text, params object[] args)
        {
            Log.Info($"{logPrefix}: {text}", args);
        }
        public void Debug(string text, params object[] args)
        {
            Log.Debug($"{logPrefix}: {text}", args);
        }
        public void Warn(string text, params object[] args)
        {
            Log.Warn($"{logPrefix}: {text}", args);
        }
        /// <summary>
        /// A call with exactly one Exception argument binds to this overload rather than the params
        /// one, so Log gets the exception itself.
        /// </summary>
        public void Warn(string text, Exception e)
        {
            Log.Warn($"{logPrefix}: {text}", e);
        }
        public void Error(string text, params object[] args)
        {
            Log.Error($"{logPrefix}: {text}", args);
        }
        public void Error(string text, Exception e)
        {
            Log.Error($"{logPrefix}: {text}", e);
        }
    }
}
