using System;

namespace HybridStoreTester
{
    enum TestdataType
    {
        Text,
        File,
        Random
    }

    /// <summary>
    /// What a write sends: generated text, an existing file or random data, with its retention
    /// date, size and name (see TestMainForm.GetDataInfo and GetData).
    /// </summary>
    class TestData
    {
        public TestdataType type;
        public DateTime retention;
        public long size;
        public string name;

        /// <summary>
        /// The user's text for Text, the file path for File, null for Random.
        /// </summary>
        public string fileInfo;

        /// <summary>
        /// When above 0 it is appended to the text header, so each file of a mass write differs.
        /// </summary>
        public int UniqueCounterForText;

        public string GetFileInfo()
        {
            return fileInfo;
        }
    }
}
