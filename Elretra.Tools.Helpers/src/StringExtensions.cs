namespace Elretra.Tools.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text without the suffix, when it ends with it.
        /// </summary>
        public static string TrimIfEndsWith(this string text, string suffix) =>
            text != null && text.EndsWith(suffix) ? text.Substring(0, text.Length - suffix.Length) : text;
    }
}
