// Stand-in for the outside library's configuration-file loader (Pam.Config.PamConfigLoader):
// opens an XML .config file with System.Configuration and hands out its section of type T.
using System.Configuration;
using System.IO;
using System.Linq;

namespace Pam.Config
{
    public class PamConfigLoader<T> where T : PamConfigSectionBase, new()
    {
        private System.Configuration.Configuration configuration;
        private FileSystemWatcher watcher;

        /// <summary>The section of type T in the loaded file, or null when the file has none.</summary>
        public T PamSection { get; private set; }

        /// <summary>The full path of the loaded file.</summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// Loads the file and returns its section of type T. With createSection a missing file or
        /// section is created (named after T), so that <see cref="Save"/> writes it.
        /// </summary>
        public T Load(string path, bool createSection = false)
        {
            FilePath = Path.GetFullPath(path);
            var map = new ExeConfigurationFileMap { ExeConfigFilename = FilePath };
            configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            PamSection = configuration.Sections.Cast<ConfigurationSection>().OfType<T>().FirstOrDefault();
            if (PamSection == null && createSection)
            {
                PamSection = new T();
                configuration.Sections.Add(typeof(T).Name, PamSection);
            }
            return PamSection;
        }

        /// <summary>Loads the file and loads it again whenever it changes on disk.</summary>
        public T LoadAndWatch(string path)
        {
            var section = Load(path);
            watcher?.Dispose();
            watcher = new FileSystemWatcher(Path.GetDirectoryName(FilePath), Path.GetFileName(FilePath));
            watcher.Changed += (s, e) => Load(FilePath);
            watcher.EnableRaisingEvents = true;
            return section;
        }

        /// <summary>Writes the loaded configuration, with its section, back to <see cref="FilePath"/>.</summary>
        public void Save()
        {
            PamSection?.Clean();
            if (PamSection != null)
                PamSection.SectionInformation.ForceSave = true;
            configuration.Save(ConfigurationSaveMode.Modified);
        }
    }
}
