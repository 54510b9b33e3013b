/*
 * Loads a list of blocked keys when constructed and answers exact, case-sensitive lookups against
 * it. The constructor runs the shared download-or-disk fallback, which calls back into Parse, so
 * the list has to exist before Download runs.
 */
using System.Collections.Generic;
using System.IO;

namespace UpdateManager
{
    class Blacklist : DataObject
    {
        public const string blacklistFile = "blacklist.csv";

        private readonly List<BlacklistEntry> blacklist;

        private bool _cached;
        public bool Cached
        {
            get { return _cached; }
            set { _cached = value; }
        }

        public Blacklist()
        {
            blacklist = new List<BlacklistEntry>();
            // This is true when the network fetch failed, so the entries came from the saved local
            // copy, or from nothing if no copy exists.
            Cached = Download(blacklistFile);
        }

        public bool Find(string entry)
        {
            return blacklist.Exists((bEntry) => bEntry.Entry == entry);
        }

        protected override void Parse(StreamReader sr)
        {
            while (!sr.EndOfStream)
            {
                string entry = sr.ReadLine();
                // Lines that don't have the key shape, such as headers or blank lines, are dropped
                // without notice and never reach Find.
                if (BlacklistEntry.Valid(entry))
                {
                    blacklist.Add(new BlacklistEntry(entry));
                }
            }
        }
    }
}
