// Stand-in for the outside library's data-corruption exception (Pam.Archive / Nornenia.Archive):
// thrown when stored data does not match what was expected of it.
using System;

namespace Pam.Archive
{
    public class PamDataCorruptionException : Exception
    {
        public PamDataCorruptionException(object source, string expected, string actual)
            : base($"Data corruption in {source}: expected {expected}, but found {actual}.")
        {
        }
    }
}
