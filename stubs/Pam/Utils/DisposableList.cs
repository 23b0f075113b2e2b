// Stand-in for the outside library's disposable list (Pam.Utils / Nornenia.Utils): a list that
// disposes its items when it is disposed.
using System;
using System.Collections.Generic;

namespace Pam.Utils
{
    public class DisposableList<T> : List<T>, IDisposable where T : IDisposable
    {
        public void Dispose()
        {
            foreach (var item in this)
                item?.Dispose();
            Clear();
        }
    }
}
