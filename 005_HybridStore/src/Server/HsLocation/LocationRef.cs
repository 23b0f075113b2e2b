/*
 * Holds a stored file's id with a short flag string, written as "id|flags" where the last '|'
 * separates them; it also carries temp folder paths in CommonSettings. Flags are single
 * characters, 'g' for GZip compression and 'c' for encryption, which the properties add or remove
 * in place; FullData rebuilds the combined string.
 */
using System;

namespace HybridStore.Server.HsLocation
{
    public class LocationRef
    {
        public string Data;
        public string ExtraInfo;

        public LocationRef()
        {
            Data = "";
        }
        /// <summary>
        /// Splits at the last '|', so "a|b|g" gives Data "a|b" and ExtraInfo "g", and an id without
        /// '|' has no flags.
        /// </summary>
        public LocationRef(string data)
        {
            int index = data.LastIndexOf('|');
            if (index < 0)
            {
                Data = data;
                ExtraInfo = null;
            }
            else
            {
                Data = data.Substring(0, index);
                ExtraInfo = data.Substring(index + 1);
            }
        }

        public LocationRef(string data, string extra)
        {
            this.Data = data;
            this.ExtraInfo = extra;
        }

        public override string ToString()
        {
            return this.FullData;
        }

        /// <summary>
        /// Same parsing as the string constructor, used by the FullData setter.
        /// </summary>
        private void Set(string data)
        {
            int index = data.LastIndexOf('|');
            if (index < 0)
            {
                Data = data;
                ExtraInfo = null;
            }
            else
            {
                Data = data.Substring(0, index);
                ExtraInfo = data.Substring(index + 1);
            }
        }

        public string FullData
        {
            get
            {
                // Without flags no '|' is appended, so "abc" round-trips unchanged; an empty flag
                // string is dropped the same way. An id that contains '|' itself keeps the
                // separator, so parsing still splits after the id.
                if (String.IsNullOrEmpty(this.ExtraInfo) && this.Data?.Contains('|') != true)
                {
                    return this.Data;
                }
                else
                {
                    // Data "a|b" with no flags gives "a|b|", which parses back to Data "a|b" with
                    // empty flags.
                    return this.Data + '|' + this.ExtraInfo;
                }
            }
            set => this.Set(value);
        }


        public void ClearFlags()
        {
            ExtraInfo = null;
        }

        /// <summary>
        /// Adds a flag once or removes every occurrence of it; removing the last flag leaves an
        /// empty string, which FullData drops, so clearing 'g' turns "abc|g" into "abc".
        /// </summary>
        private void SetFlag(bool value, char key)
        {
            if (value)
            {
                if (ExtraInfo == null)
                {
                    ExtraInfo = key.ToString();
                }
                else if(!ExtraInfo.Contains(key))
                {
                    ExtraInfo += key;
                }
            }
            else
            {
                if (ExtraInfo != null)
                {
                    ExtraInfo = ExtraInfo.Replace(key.ToString(), "");
                }
            }
        }

        private bool HasFlag(char key)
        {
            if (ExtraInfo == null)
            {
                return false;
            }
            return ExtraInfo.Contains(key);
        }

        public bool GZipCompression
        {
            get => this.HasFlag('g');
            set => this.SetFlag(value, 'g');
        }

        public bool Encrypted
        {
            get => this.HasFlag('c');
            set => this.SetFlag(value, 'c');
        }
    }

    /// <summary>
    /// Temp folder paths handed to HybridStoreLocationBase.Init, copied as given, including nulls.
    /// </summary>
    public class CommonSettings
    {
        public string TempDirRead;
        public string TempDirWrite;

        public CommonSettings(string readDir, string writeDir)
        {
            TempDirRead = readDir;
            TempDirWrite = writeDir;
        }
    }
}
