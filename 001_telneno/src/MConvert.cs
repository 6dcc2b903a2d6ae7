/*
 * Lenient conversions from values that may be null or DBNull.Value to strings and primitive types.
 * Each method starts from a fallback value and replaces it only when the input is not null and the
 * conversion succeeds. Every exception is swallowed, so a failed conversion cannot be told apart
 * from an input that really held the fallback.
 */
using System;

namespace telneno
{
    public static class MConvert
    {
        /// <summary>
        /// Treats both a null reference and DBNull.Value as null.
        /// </summary>
        public static Boolean IsNull(Object value)
        {
            return (value == null || Convert.IsDBNull(value));
        }

        /// <summary>
        /// Null, DBNull and a throwing ToString all give an empty string.
        /// </summary>
        public static String ToString(Object value)
        {
            var sValue = String.Empty;

            try
            {
                if (!IsNull(value))
                    sValue = value.ToString();
            }
            catch
            {
            }

            return sValue;
        }

        /// <summary>
        /// Like ToString(value) but with a caller-chosen fallback; e.g. ToString(DBNull.Value, "-")
        /// returns "-".
        /// </summary>
        public static String ToString(Object value, String sNullValue)
        {
            var sValue = sNullValue;

            try
            {
                if (!IsNull(value))
                    sValue = value.ToString();
            }
            catch
            {
            }

            return sValue;
        }

        /// <summary>
        /// A plain cast, not a conversion: any value that is not already a byte array throws
        /// InvalidCastException, which is swallowed, giving null.
        /// </summary>
        public static Byte[] ToBinary(Object value)
        {
            Byte[] aValue = null;

            try
            {
                if (!IsNull(value))
                    aValue = (Byte[]) value;
            }
            catch
            {
            }

            return aValue;
        }

        /// <summary>
        /// DateTime.MinValue marks null or unparseable input; strings are parsed with the current
        /// culture.
        /// </summary>
        public static DateTime ToDateTime(Object value)
        {
            var oValue = DateTime.MinValue;

            try
            {
                if (!IsNull(value))
                    oValue = Convert.ToDateTime(value);
            }
            catch
            {
            }

            return oValue;
        }

        /// <summary>
        /// Convert.ToInt32 rounds fractions to even (2.5 gives 2, 3.5 gives 4); out-of-range values
        /// such as 3e9 throw OverflowException, so the result is 0.
        /// </summary>
        public static int ToInt(Object value)
        {
            var nValue = 0;

            try
            {
                if (!IsNull(value))
                    nValue = Convert.ToInt32(value);
            }
            catch
            {
            }

            return nValue;
        }

        public static long ToLong(Object value)
        {
            long nValue = 0;

            try
            {
                if (!IsNull(value))
                    nValue = Convert.ToInt64(value);
            }
            catch
            {
            }

            return nValue;
        }

        /// <summary>
        /// Out-of-range input such as 40000 overflows Int16 and returns 0.
        /// </summary>
        public static short ToShort(Object value)
        {
            short nValue = 0;

            try
            {
                if (!IsNull(value))
                    nValue = Convert.ToInt16(value);
            }
            catch
            {
            }

            return nValue;
        }

        /// <summary>
        /// Values outside 0 to 255, e.g. 256 or -1, overflow and return 0.
        /// </summary>
        public static byte ToByte(Object value)
        {
            byte nValue = 0;

            try
            {
                if (!IsNull(value))
                    nValue = Convert.ToByte(value);
            }
            catch
            {
            }

            return nValue;
        }

        public static decimal ToDecimal(Object value)
        {
            var dValue = default(decimal);

            try
            {
                if (!IsNull(value))
                    dValue = Convert.ToDecimal(value);
            }
            catch
            {
            }

            return dValue;
        }

        /// <summary>
        /// Unlike ToDecimal, null, DBNull and failed conversions return null instead of 0.
        /// </summary>
        public static decimal? ToNullableDecimal(Object value)
        {
            var cnValue = default(decimal?);

            try
            {
                if (!IsNull(value))
                    cnValue = Convert.ToDecimal(value);
            }
            catch
            {
            }

            return cnValue;
        }

        /// <summary>
        /// Strings "True"/"False" are accepted in any case, and numbers are true when non-zero;
        /// other text such as "yes" throws and returns false.
        /// </summary>
        public static Boolean ToBool(Object value)
        {
            var bValue = false;

            try
            {
                if (!IsNull(value))
                    bValue = Convert.ToBoolean(value);
            }
            catch
            {
            }

            return bValue;
        }

        public static float ToFloat(Object value)
        {
            float fValue = 0;

            try
            {
                if (!IsNull(value))
                    fValue = Convert.ToSingle(value);
            }
            catch
            {
            }

            return fValue;
        }

        public static double ToDouble(Object value)
        {
            double dValue = 0;

            try
            {
                if (!IsNull(value))
                    dValue = Convert.ToDouble(value);
            }
            catch
            {
            }

            return dValue;
        }
    }
}
