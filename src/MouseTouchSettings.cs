/*
 * Holds one process-wide press-and-hold duration, which starts at 500 and is changed only through
 * SetPressHoldDuration.
 */
namespace PRIRORA.UtilsLib
{
    public static class MouseTouchSettings
    {
        public static double PressHoldDuration { get; private set; } = 500;

        public static void SetPressHoldDuration(double pressHoldDuration)
        {
            PressHoldDuration = pressHoldDuration;
        }
    }
}
