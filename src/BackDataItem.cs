/*
 * Serializable records describing items for backup. A BackDataItem pairs a phone path and a
 * directory flag with a list of DataInfo records. The path and flag are fixed at construction and
 * read-only afterwards, and callers fill the list through the DataInfos property. Each DataInfo
 * holds two path strings, a directory flag and the strings Power and Owner, all settable.
 */
using System;
using System.Collections.Generic;
using PriviZo.Mobile;
using System.IO;

namespace PriviZo.Functions.WebBackup
{
    [System.Serializable]
    public class BackDataItem
    {
        private string phonePath = string.Empty;

        /// <summary>
        /// Defaults to true, so an item built with the parameterless constructor is a directory
        /// with an empty path.
        /// </summary>
        private bool isDir = true;

        private List<DataInfo> dataInfos = new List<DataInfo>();

        public BackDataItem()
        { 
            
        }

        public BackDataItem(string ipath,bool isdir)
        {
            this.phonePath = ipath;
            isDir = isdir;
        }

        public string PhonePath
        {
            get { return phonePath; }
        }

        public bool IsDirectory
        {
            get { return isDir; }
        }

        /// <summary>
        /// Returns the live list rather than a copy; with no setter, adding to it is how records
        /// get attached to an item.
        /// </summary>
        public List<DataInfo> DataInfos
        {
            get { return dataInfos; }
        }

    }

    [System.Serializable]
    public class DataInfo
    {
        private bool isDirectory;

        private string path = string.Empty;

        private string iPath = string.Empty;

        private string power = string.Empty;

        private string owner = string.Empty;

        public DataInfo() { 
        
        }

        /// <summary>
        /// Passes empty strings for Power and Owner.
        /// </summary>
        public DataInfo(string path,string ipath,bool isDir):this(path,ipath,isDir,"","")
        { 
        }

        public DataInfo(string path, string ipath, bool isDir,string power,string owner)
        {
            this.path = path;
            this.iPath = ipath;
            isDirectory = isDir;
            this.power = power;
            this.owner = owner;
        }

        public bool IsDirectory
        {
            get { return isDirectory; }
            set { isDirectory = value; }
        }

        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        public string IPath
        {
            get { return iPath; }
            set { iPath = value; }
        }

        public string Power
        {
            get { return power; }
            set { power = value; }
        }

        public string Owner
        {
            get { return owner; }
            set { owner = value; }
        }
    }
}
