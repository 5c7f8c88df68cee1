namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Queries and controls OS services by name.
    /// </summary>
    public interface IProvidesServiceManagement
    {
        /// <summary>
        /// Gets the service status.
        /// </summary>
        /// <param name="serviceName">The application name.</param>
        /// <returns>Status of the service installation (stopped, running or uninstalled).</returns>
        ServiceStatus GetServiceStatus(string serviceName);

        /// <summary>
        /// Waits for a particular status for the specified period of time.
        /// </summary>
        /// <param name="serviceName">The application name.</param>
        /// <param name="serviceStatus">Desired application service status.</param>
        /// <param name="timeoutMilliseconds">The timeout milliseconds.</param>
        /// <returns>
        /// Status of the service installation at timeout.
        /// </returns>
        ServiceStatus WaitForServiceStatus(string serviceName, ServiceStatus serviceStatus, int timeoutMilliseconds);

        /// <summary>
        /// Restarts the service async.
        /// </summary>
        /// <param name="serviceName">The name.</param>
        void RestartServiceAsync(string serviceName);
    }
}
