/*
 * Null-aware, element-wise equality for arrays of any element type.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace telneno
{
    public static class MArray
    {
        /// <summary>
        /// Two nulls are equal, and one null or different lengths are unequal; elements are then
        /// compared with Object.Equals, e.g. {1,2} vs {1,3} fails at index 1.
        /// </summary>
        public static bool Equals<T>(T[] aArrayA, T[] aArrayB)
        {
            if (aArrayA == null)
                return (aArrayB == null);

            if (aArrayB == null)
                return false;

            if (aArrayA.Length != aArrayB.Length)
                return false;

            for (var nIndex = 0; nIndex < aArrayA.Length; nIndex++)
                if (!Object.Equals(aArrayA[nIndex], aArrayB[nIndex]))
                    return false;

            return true;
        }
    }
}
