namespace Telvonex.OptimizerCommon.SystemControl.Communication.SecureConnection
{
    /// <summary>
    /// Represents a authorization response object.
    /// </summary>
    public class AuthorizationResponse
    {
        /// <summary>
        /// Initializes a new instance of <see cref="AuthorizationResponse"/> class.
        /// </summary>
        /// <param name="isAccessGranted">The value that indicates the test result.</param>
        /// <param name="connectionInfo">The secure connection info object.</param>
        public AuthorizationResponse(bool isAccessGranted, ConnectionInfo connectionInfo = null)
        {
            IsAccessGranted = isAccessGranted;
            ConnectionInfo = connectionInfo;
        }

        /// <summary>
        /// Gets the value that indicates the test result.
        /// </summary>
        public bool IsAccessGranted { get; private set; }

        /// <summary>
        /// Gets the secure connection info object.
        /// </summary>
        public ConnectionInfo ConnectionInfo { get; private set; }
    }
}
