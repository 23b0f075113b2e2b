// Stand-in for the outside library's string extensions (Pam.Utils / Nornenia.Utils).
namespace Pam.Utils
{
    public static class StringExtensions
    {
        public static bool IsNotEmpty(this string text) => !string.IsNullOrEmpty(text);
    }
}
