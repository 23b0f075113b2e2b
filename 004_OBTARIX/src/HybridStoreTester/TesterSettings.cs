/*
 * Stores the tester's connection and run values as XML attributes and persists them to one fixed
 * file in the user's temp folder. Save serializes with WriteXmlData, and Read loads with
 * ReadXmlData; Read returns null instead of throwing, so callers must handle a missing result.
 */
using System;
using System.Drawing.Design;
using System.Xml;
using System.Xml.Serialization;
using HybridStore.API;
using System.IO;

namespace HybridStoreTester
{
    public class TesterSettings
    {
        [XmlAttribute]
        public string Url;

        [XmlAttribute]
        public string Tenant;

        [XmlAttribute]
        public string TimeOut;

        [XmlAttribute]
        public string SchemeId;

        [XmlAttribute]
        public string HsFileId;

        [XmlAttribute]
        public bool IsSharedId;

        [XmlAttribute]
        public string MassFile;

        [XmlAttribute]
        public string MassLimit;

        [XmlAttribute]
        public string SaveDir;

        private static string GetConfigFile()
        {
            // Save and Read both use this one path, so each save replaces the last.
            return System.IO.Path.Combine(System.IO.Path.GetTempPath(), "HybridStoreTester.xml");
        }


        public static void Save(TesterSettings settings)
        {
            string file = GetConfigFile();

            var data = settings.WriteXmlData<TesterSettings>();
            File.WriteAllBytes(file, data);
        }

        public static TesterSettings Read()
        {
            string file = GetConfigFile();
            // A missing file, or any exception while reading or parsing it, makes Read return
            // null.
            try
            {
                if (File.Exists(file))
                    return File.ReadAllBytes(file).ReadXmlData<TesterSettings>();
            }
            catch(Exception )  {  }

            return null;
        }
    }

}
