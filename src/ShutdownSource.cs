namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Represents what was the source of shut down.
    /// Those are all reasons in which TruemixApp can be shut down.
    /// </summary>
    public enum ShutdownSource
    {
        /// <summary>
        /// The values are explicit, so persisted or logged numbers keep their meaning; append new
        /// members rather than renumbering.
        /// </summary>
        Unknown = 0x0000,
        SystemStartSequencer = 0x0001,
        SessionEnding = 0x0002,
        UserShutDown = 0x0003,
        MultipleInstancesForbidden = 0x0004
    }
}
