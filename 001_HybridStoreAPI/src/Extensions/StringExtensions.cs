/*
 * Strips every character that is not a letter or digit from a string, treating null as an empty
 * string.
 */
using System.Text;

namespace HybridStore.API.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Returns only the letters and digits of the text ("" for null).
        /// </summary>
        public static string LetterOrDigitsOnly(this string text)
        {
            if (text == null)
                return "";
            else
            {
                // Capacity is the input length, the most the result can hold, so the builder never
                // grows; for example "a-1 b" yields "a1b".
                var sb = new StringBuilder(text.Length);
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];
                    if (char.IsLetterOrDigit(c))
                        sb.Append(c);
                }
                return sb.ToString();
            }
        }
    }
}
