/*
 * Loads the HybridStoreConfig section through a PamConfigLoader and, when loading throws or yields
 * a section of another runtime type, rewrites the section's type attribute in the XML file and
 * loads again. LoadAndUpgrade drives this flow, and ReplaceConfigSectionClass is the one step that
 * writes to disk. The loader object carries its state across both loads, and its PamSection after
 * the last load is what the caller gets.
 */
using Pam.Config;
using System;
using System.IO;
using System.Xml;

namespace HybridStore.API.Config
{
    public class ConfigFileCheck
    {
        public static HybridStoreConfig LoadAndUpgrade(PamConfigLoader<HybridStoreConfig> configLoader, string configFile, bool watch)
        {
            if (configLoader == null)
                configLoader = new PamConfigLoader<HybridStoreConfig>();

            // The mode is chosen once, so the first load and any reload run the same way; with
            // watch set, the reload also goes through LoadAndWatch.
            Action<string> loadConfig;

            if (watch)
                loadConfig = (s) => configLoader.LoadAndWatch(s);
            else
                loadConfig = (s) => configLoader.Load(s);

            try
            {
                loadConfig(configFile);
                if (configLoader.PamSection == null)
                    return null;

                // An exact runtime type check, so a section read through any other class is
                // upgraded; the reload runs even when the rewrite changed nothing.
                if (configLoader.PamSection.GetType() != typeof(HybridStoreConfig))
                {
                    ReplaceConfigSectionClass(configLoader.FilePath);
                    loadConfig(configFile);
                }
                return configLoader.PamSection;
            }
            catch (Exception)
            {
                // Some older version ...
                ReplaceConfigSectionClass(configFile);
                // If this second load throws too, the exception leaves the method.
                loadConfig(configFile);
                return configLoader.PamSection;
            }
        }

        private static bool ReplaceConfigSectionClass(string filePath)
        {
            // check there is a section with the name for the section handler
            string xmlContents = File.ReadAllText(filePath);
            XmlDocument xmlDoc = new XmlDocument();
            // Keeps the file's original layout when OuterXml is written back.
            xmlDoc.PreserveWhitespace = true;
            xmlDoc.LoadXml(xmlContents);


            // section
            XmlNodeList sections = xmlDoc.SelectNodes("/configuration/configSections/section[@name=\"HybridStoreConfig\"]");
            bool dirty = false;

            if (sections == null)
                return false;

            foreach (XmlElement section in sections)
            {
                if (!string.Equals(section.GetAttribute("type"), "HybridStore.API.Config.HybridStoreConfig, HybridStore.API"))
                {
                    section.SetAttribute("type", "HybridStore.API.Config.HybridStoreConfig, HybridStore.API");
                    dirty = true;
                }
            }

            if (dirty)
                File.WriteAllText(filePath, xmlDoc.OuterXml);

            return dirty;
        }
    }
}
