namespace System
{
    /// <summary>
    /// string.Contains with a comparison, which net48 lacks.
    /// </summary>
    internal static class StringExtensions
    {
        public static bool Contains(this string text, string value, StringComparison comparisonType)
        {
            return text.IndexOf(value, comparisonType) >= 0;
        }
    }
}
