namespace LanmeRix.Common
{
    public static class StringExtentions
    {
        /// <summary>
        /// string.Format with the format as the target, e.g. "{0} of {1}".Fx(1, 2) gives "1 of 2".
        /// </summary>
        public static string Fx(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
