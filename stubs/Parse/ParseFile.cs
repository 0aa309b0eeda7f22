// A working replacement of the backend SDK's file reference: a file field of a row. The file's bytes
// live in <data folder>/files/<name> (see ParseClient.cs for the JSON convention), and Url is a
// file:// URL to them that the engine stand-in's WWW reads.
using System;

namespace Parse
{
    public class ParseFile
    {
        internal ParseFile(string name, Uri url)
        {
            Name = name;
            Url = url;
        }

        /// <summary>The file's name as stored in the row.</summary>
        public string Name { get; private set; }

        /// <summary>Where the file's bytes are read from.</summary>
        public Uri Url { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
