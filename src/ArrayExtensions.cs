namespace Common.Utils
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// The items in brackets, comma-separated, e.g. [zoneA, zoneB].
        /// </summary>
        public static string ToStringPretty(this string[] items)
        {
            return "[" + string.Join(", ", items) + "]";
        }
    }
}
