namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Process-wide policy for exceptions that reach the top of a thread, task or wrapped action.
    /// </summary>
    public static class ProcessUtil
    {
        /// <summary>
        /// False by default: such an exception is logged and swallowed. When true, it is rethrown
        /// so that it terminates the process.
        /// </summary>
        public static bool UnhandledExceptionsTerminateProcess { get; set; }
    }
}
