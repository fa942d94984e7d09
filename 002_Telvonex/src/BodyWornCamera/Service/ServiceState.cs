using System;
using Telvonex.BodyWornCamera.Service.ConnectionInfo;

namespace Telvonex.BodyWornCamera.Service
{
    public delegate void ServiceStateChangedEventHandler(object sender, ServiceStateChangedEventArgs e);

    public enum ServiceStatus
    {
        Unknown,
        NotInstalled,
        Stopped,
        NoConnection,
        Starting,
        Stopping,
        Restarting,
        Initializing,
        NotReady,
        Ready,
        Error,
        Failed
    }

    /// <summary>
    /// The service's state as the manager shows it: a status and, for a failure, the caption,
    /// description and tooltip of the error. It crosses the process boundary by value.
    /// </summary>
    [Serializable]
    public class ServiceState
    {
        public ServiceState(ServiceStatus serviceStatus)
        {
            ServiceStatus = serviceStatus;
        }

        /// <summary>
        /// A failure; isRecovering marks an error the service retries by itself, so the manager
        /// does not notify the user of it.
        /// </summary>
        public ServiceState(string errorCaption, string errorDescription, string errorTooltip = null, bool isRecovering = false)
            : this(ServiceStatus.Failed)
        {
            ErrorCaption = errorCaption;
            ErrorDescription = errorDescription;
            ErrorTooltip = errorTooltip;
            SuppressNotification = isRecovering;
        }

        /// <summary>
        /// A copy of the state that tells whether recordings are being transferred.
        /// </summary>
        public ServiceState(ServiceState serviceState, bool streaming)
        {
            ServiceStatus = serviceState.ServiceStatus;
            ErrorCaption = serviceState.ErrorCaption;
            ErrorDescription = serviceState.ErrorDescription;
            ErrorTooltip = serviceState.ErrorTooltip;
            SuppressNotification = serviceState.SuppressNotification;
            IsTransferring = streaming;
        }

        public ServiceStatus ServiceStatus { get; }

        public string ErrorCaption { get; }

        public string ErrorDescription { get; }

        public string ErrorTooltip { get; }

        public bool SuppressNotification { get; }

        public bool IsTransferring { get; }

        public override bool Equals(object obj)
        {
            return obj is ServiceState other
                && ServiceStatus == other.ServiceStatus
                && ErrorCaption == other.ErrorCaption
                && ErrorDescription == other.ErrorDescription
                && ErrorTooltip == other.ErrorTooltip
                && SuppressNotification == other.SuppressNotification
                && IsTransferring == other.IsTransferring;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = ServiceStatus.GetHashCode();
                hash = (hash * 397) ^ (ErrorCaption?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ (ErrorDescription?.GetHashCode() ?? 0);
                return (hash * 397) ^ IsTransferring.GetHashCode();
            }
        }

        public override string ToString()
        {
            var text = ServiceStatus.ToString();
            if (IsTransferring)
            {
                text += " (transferring)";
            }

            return string.IsNullOrEmpty(ErrorCaption) ? text : $"{text}: {ErrorCaption} - {ErrorDescription}";
        }
    }

}
