using System;
using System.Globalization;

namespace LanmeRix.Common.SharePoint.Client.Extentions
{
    /// <summary>
    /// Converts field values without throwing: null or a value that does not convert gives the
    /// default. Callable as ObjectSafeConvert.ToDouble(v, 0) or v.ToDouble(0).
    /// </summary>
    public static class ObjectSafeConvert
    {
        public static double ToDouble(this object value, double defaultValue)
        {
            try
            {
                return value == null ? defaultValue : Convert.ToDouble(value, CultureInfo.CurrentCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return defaultValue;
            }
        }

        public static bool ToBoolean(this object value, bool defaultValue)
        {
            try
            {
                return value == null ? defaultValue : Convert.ToBoolean(value, CultureInfo.CurrentCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException)
            {
                return defaultValue;
            }
        }
    }
}
