using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

namespace HybridStore.API.Settings
{
    /// <summary>
    /// Bound settings that can also be changed: a change is written back into the settings file.
    /// </summary>
    public interface IWritableOptions<out T> : IOptions<T> where T : class, new()
    {
        /// <summary>
        /// Applies the change to the section as the settings file holds it and writes the file;
        /// when the change returns false nothing is written.
        /// </summary>
        bool Update(Func<T, bool> apply);
    }

    /// <summary>
    /// Writes one section back, as SettingsLoader does, into the most specific of the given
    /// settings files that holds it (the last, least specific one when none does), so that the
    /// section changed is the one that is read. The files are those the host reads from the
    /// program's folder.
    /// </summary>
    public class WritableOptions<T> : IWritableOptions<T> where T : class, new()
    {
        private readonly IOptionsMonitor<T> options;
        private readonly IConfigurationRoot? configuration;
        private readonly string[] sectionPath;
        private readonly string[] files;

        public WritableOptions(IHostEnvironment environment, IOptionsMonitor<T> options, IConfigurationRoot? configuration, string section, string[] files)
        {
            this.options = options;
            this.configuration = configuration;
            this.sectionPath = section.Split(':');
            this.files = files.Select(f => Path.Combine(AppContext.BaseDirectory, f)).ToArray();
        }

        public T Value => options.CurrentValue;

        public bool Update(Func<T, bool> apply)
        {
            var file = files.FirstOrDefault(HoldsSection) ?? files[files.Length - 1];
            var changed = new SettingsLoader<T>().ModifySettings(file, sectionPath, apply);
            if (changed)
                configuration?.Reload();
            return changed;
        }

        private bool HoldsSection(string file)
        {
            if (!File.Exists(file))
                return false;
            var node = JsonNode.Parse(File.ReadAllText(file), null, SettingsLoader<T>.CreateDocumentOptions());
            foreach (var key in sectionPath)
                node = (node as JsonObject)?[key];
            return node != null;
        }
    }
}
