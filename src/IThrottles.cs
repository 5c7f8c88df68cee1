/*
 * Contract the throttlers implement: ShouldThrottle is asked per event, and ResetState starts
 * over.
 */
namespace PRIRORA.UtilsLib
{
    public interface IThrottles
    {
        bool ShouldThrottle();

        void ResetState();
    }
}
