// Stand-in for the outside library's path helpers (Pam.Utils / Nornenia.Utils).
namespace Pam.Utils
{
    public static class PathHelper
    {
        private const string InvalidChars = "\\/:*?\"<>|";

        /// <summary>Makes name usable as a file name on any system: characters that a file system
        /// refuses become '_', and a name longer than maxLength is cut before its extension.</summary>
        public static string CreateFileName(string name, int maxLength)
        {
            var chars = name.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
                if (chars[i] < ' ' || InvalidChars.IndexOf(chars[i]) >= 0) chars[i] = '_';
            var result = new string(chars);
            if (result.Length <= maxLength) return result;

            int dot = result.LastIndexOf('.');
            var ext = dot > 0 && result.Length - dot < maxLength ? result.Substring(dot) : "";
            return result.Substring(0, maxLength - ext.Length) + ext;
        }
    }
}
