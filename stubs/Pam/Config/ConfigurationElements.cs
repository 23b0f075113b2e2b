// Stand-in for the outside library's configuration-element base classes (Pam.Config):
// a keyed element, a typed element collection and a section base, on System.Configuration.
using System.Collections.Generic;
using System.Configuration;

namespace Pam.Config
{
    /// <summary>An element that a <see cref="ConfigurationElementCollection{T}"/> keys by <see cref="GetElementKey"/>.</summary>
    public abstract class ConfigurationElementForCollection : ConfigurationElement
    {
        public abstract object GetElementKey();
    }

    /// <summary>A collection of <typeparamref name="T"/> elements, enumerable as T.</summary>
    public class ConfigurationElementCollection<T> : ConfigurationElementCollection, IEnumerable<T>
        where T : ConfigurationElementForCollection, new()
    {
        public void Add(T element) => BaseAdd(element);

        protected override ConfigurationElement CreateNewElement() => new T();

        protected override object GetElementKey(ConfigurationElement element) => ((T)element).GetElementKey();

        public new IEnumerator<T> GetEnumerator()
        {
            foreach (var element in (System.Collections.IEnumerable)this)
                yield return (T)element;
        }
    }

    /// <summary>Base of a configuration section handled by <see cref="PamConfigLoader{T}"/>.</summary>
    public abstract class PamConfigSectionBase : ConfigurationSection
    {
        /// <summary>Removes what the section should not keep; called before the section is saved.</summary>
        public abstract void Clean();
    }
}
