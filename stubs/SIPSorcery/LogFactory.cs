// Stand-in for SIPSorcery's global log factory (SIPSorcery is not served).
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace SIPSorcery
{
    public static class LogFactory
    {
        private static ILoggerFactory factory = NullLoggerFactory.Instance;

        public static void Set(ILoggerFactory loggerFactory)
        {
            factory = loggerFactory ?? NullLoggerFactory.Instance;
        }

        public static ILogger CreateLogger(string name)
        {
            return factory.CreateLogger(name);
        }
    }
}
