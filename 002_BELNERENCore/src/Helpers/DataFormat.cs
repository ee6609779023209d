using System;

namespace BELNEREN.Core.Helpers
{
    /// <summary>
    /// Conversions of loosely typed values (WMI properties, nullable flags) that give a plain
    /// default instead of throwing when the value is null, DBNull or of another form.
    /// </summary>
    public static class DataFormat
    {
        /// <summary>
        /// Null and DBNull give an empty string.
        /// </summary>
        public static string GetString(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return "";
            }

            return value.ToString().Trim();
        }

        /// <summary>
        /// Null, DBNull and text that is not a boolean give false; numbers are true when not zero.
        /// </summary>
        public static bool GetBoolean(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return false;
            }

            if (value is bool b)
            {
                return b;
            }

            if (bool.TryParse(value.ToString(), out bool result))
            {
                return result;
            }

            if (double.TryParse(value.ToString(), out double number))
            {
                return number != 0;
            }

            return false;
        }
    }
}
