/*
 * Declares three architecture values, Any, X32 and X64, with no logic.
 */
using System.Management;

namespace PRIRORA.UtilsLib
{
    public enum Architecture
    {
        Any,
        X32,
        X64
    }
}
