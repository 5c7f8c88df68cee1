namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Service status as described in <c>System.ServiceProcess.ServiceController</c> and only System V LSB compliant.
    /// </summary>
    public enum ServiceStatus
    {
        /// <summary>
        /// UnknownService means the name was not found; UnknownStatus means it was found but its
        /// state could not be mapped.
        /// </summary>
        UnknownService,
        UnknownStatus,
        Stopped,
        StartPending,
        StopPending,
        Running,
        ContinuePending,
        PausePending,
        Paused
    }
}
