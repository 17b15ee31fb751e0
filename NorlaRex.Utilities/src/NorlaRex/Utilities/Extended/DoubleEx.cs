/*
 * Rounds a double to the nearest int; Math.Round sends halves to the even neighbour, so 2.5 gives
 * 2.
 */
using System;

namespace NorlaRex.Utilities.Extended
{
    public static class DoubleEx
    {
        /// <summary>
        /// The nearest integer.
        /// </summary>
        public static int Arrondi(double value)
        {
            return (int)Math.Round(value);
        }
    }
}
