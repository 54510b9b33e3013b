/*
 * Keeps two process-wide maps keyed by file name: one from the name to the local path of a saved
 * copy, and one from the name to the last downloaded bytes. Http fills both maps and DataObject
 * reads them back through Http.
 */
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;

namespace UpdateManager
{
    class Cache
    {
        private static readonly Dictionary<string, string> files;
        private static readonly Dictionary<string, byte[]> bytes;

        static Cache()
        {
            files = new Dictionary<string, string>();
            bytes = new Dictionary<string, byte[]>();
        }


        public static void Add(string filename, string path)
        {
            // Assigning through the indexer replaces any earlier path for the same name instead of
            // throwing on a duplicate.
            files[filename] = path;
        }

        public static void AddBytes(string filename, byte[] data)
        {
            bytes[filename] = data;
        }

        public static string Get(string filename)
        {
            // A missing key gives null instead of an exception, and callers treat that null as
            // having no data.
            try
            {
                return files[filename];
            }
            catch(KeyNotFoundException)
            {
                return null;
            }
        }

        public static byte[] GetBytes(string filename)
        {
            try
            {
                return bytes[filename];
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }
    }
}
