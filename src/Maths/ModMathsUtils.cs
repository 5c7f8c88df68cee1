namespace PRIRORA.UtilsLib.Maths
{
    /// <summary>
    /// Modulo with a result in [0, divisor) for a positive divisor; C# % keeps the dividend's sign.
    /// </summary>
    public static class ModMathsUtils
    {
        public static double PositiveMod(this double dividend, double divisor)
        {
            // firstly, calculate remainder and return immediately if on correct side (this covers majority of cases)
            var rem = dividend % divisor;
            // This also returns -0.0 unchanged, because -0.0 >= 0 is true.
            if (rem >= 0d)
            {
                return rem;
            }

            // if negative, we add the divisor once which is guaranteed to produce the expected result (always between 0 and divisor)
            return rem + divisor;
        }
    }
}
