// A working replacement of the backend SDK's client settings: where the "backend" keeps its data.
//
// The backend is a data folder on this machine:
//   <DataFolder>/<ClassName>.json   one file per class: a JSON array of row objects, e.g.
//                                   [ { "objectId": "a1", "section": "Gallery", "version": 3 } ]
//   <DataFolder>/files/<name>       the bytes of every file field named <name>
// A row's "objectId" is its id (a row without one gets "<ClassName>_<index in the file>");
// "objectId", "createdAt" and "updatedAt" are built-in fields and are not listed by ParseObject.Keys.
// A file field is a JSON object {"__type": "File", "name": "x.png"}; it reads back as a ParseFile
// whose Url is file://<DataFolder>/files/x.png (an absolute file URL). If the object also carries
// "url" (e.g. {"__type": "File", "name": "x.png", "url": "http://127.0.0.1:8080/x.png"}), that URL
// is used instead.
using System;
using System.IO;

namespace Parse
{
    /// <summary>
    /// Settings of the backend replacement (not an SDK API of its own).
    /// </summary>
    public static class ParseClient
    {
        /// <summary>Name of the environment variable that gives the default data folder.</summary>
        public const string DataFolderVariable = "PARSE_DATA_DIR";

        private static string dataFolder;

        /// <summary>
        /// The data folder that holds the class files. When not set (null), the environment variable
        /// PARSE_DATA_DIR is read. With neither, every query fails (its task is faulted), as a
        /// backend that cannot be reached.
        /// </summary>
        public static string DataFolder
        {
            get
            {
                string folder = dataFolder;
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Environment.GetEnvironmentVariable(DataFolderVariable);
                }
                return string.IsNullOrEmpty(folder) ? null : folder;
            }
            set { dataFolder = value; }
        }

        internal static string RequireDataFolder()
        {
            string folder = DataFolder;
            if (folder == null)
            {
                throw new InvalidOperationException(
                    "The backend has no data folder: set Parse.ParseClient.DataFolder or the environment variable "
                    + DataFolderVariable + ".");
            }
            return Path.GetFullPath(folder);
        }
    }
}
