/*
 * Declares a serializable exception type with the three usual constructors: no arguments, a
 * message, or a message with an inner exception.
 */
using System;

namespace Telvonex.OptimizerCommon.Administration
{
    [Serializable]
    public class InterconnectedException: Exception
    {
        public InterconnectedException()
        {
        }

        public InterconnectedException(string message) : base(message)
        {
        }

        public InterconnectedException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
