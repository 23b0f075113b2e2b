// Stand-in for the outside library's lazily filled disposable holder (Pam.Archive / Nornenia.Archive):
// holds an item that may be set or created later, and disposes it with the holder.
using System;

namespace Pam.Archive
{
    public sealed class DisposeForLazy<T> : IDisposable where T : class
    {
        private readonly Action<T> disposer;
        private readonly Func<T> factory;

        public DisposeForLazy()
        {
        }

        /// <summary>The item is disposed through disposer instead of its own Dispose.</summary>
        public DisposeForLazy(Action<T> disposer)
        {
            this.disposer = disposer;
        }

        /// <summary>ItemNotNull creates the item through factory on first use.</summary>
        public DisposeForLazy(Func<T> factory)
        {
            this.factory = factory;
        }

        public T Item { get; set; }

        public bool IsEmpty => Item == null;

        public T ItemNotNull => Item ??= factory?.Invoke() ?? throw new InvalidOperationException("There is no item and no factory to create one.");

        public void Dispose()
        {
            var item = Item;
            Item = null;
            if (item == null) return;
            if (disposer != null) disposer(item);
            else (item as IDisposable)?.Dispose();
        }
    }
}
