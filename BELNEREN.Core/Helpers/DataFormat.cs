using System;

namespace BELNEREN.Core.Helpers
{
    /// <summary>
    /// Conversions of loosely typed values (WMI properties, nullable flags) that give a plain
    /// default when the value is missing.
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

            return value.ToString();
        }

        /// <summary>
        /// True only for a boolean true; null (or any other value) gives false.
        /// </summary>
        public static bool GetBoolean(object value)
        {
            return value is bool b && b;
        }
    }
}
