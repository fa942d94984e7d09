/*
 * Exception thrown with an optional message, marked serializable for cross-boundary transport.
 */
using System;

namespace Telvonex.OptimizerCommon.Administration.ListManagement
{
  [Serializable]
  public class IncompatibleLibraryVersionException : Exception
  {
    public IncompatibleLibraryVersionException(string message = null) : base(message)
    {
    }
  }
}
