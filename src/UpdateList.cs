/*
 * Loads name,version pairs that describe available releases and answers whether a release newer
 * than a given one exists. Construction downloads the data, or falls back to the saved copy, and
 * fills the list through Parse.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace UpdateManager
{
    class UpdateList : DataObject
    {
        private const string updateFile = "update.csv";

        private bool _cached;
        public bool Cached
        {
            get { return _cached; }
            set { _cached = value; }
        }
        
        private readonly List<Update> updateList;

        public UpdateList()
        {
            updateList = new List<Update>();
            Cached = Download(updateFile);
        }

        public void Add(string name, string version)
        {
            updateList.Add(new Update(name, version));
        }

        public void Add(Update update)
        {
            updateList.Add(update);
        }

        protected override void Parse(StreamReader sr)
        {
            while(!sr.EndOfStream)
            {
                // A line must split into exactly two comma-separated fields, with a known name and
                // a version that parses. "PCM,1.3" is kept, while "PCM,1.3,beta" and "XYZ,1.0" are
                // skipped.
                string[] line = sr.ReadLine().Split(new char[] { ',' });
                if (line.Length == 2)
                {
                    if (Update.ValidName(line[0]) && Version.TryParse(line[1], out _))
                    {
                        Add(new Update(line[0], line[1]));
                    }
                }
            }
        }

        /// <summary>
        /// version is both input and output. It must parse as a Version, or the constructor throws.
        /// Example: with current "1.2.0" and an entry "PCM,1.3", 1.3 is greater than 1.2.0, so
        /// version becomes "1.3" and the method returns true.
        /// </summary>
        public bool Find(string name, ref string version)
        {
            //Versione attuale
            Version currentVersion = new Version(version);

            if (Update.ValidName(name))
            {
                // Takes the first newer entry in file order, which is not necessarily the highest
                // version. "1.2" compares lower than "1.2.0" because a missing component counts as
                // lower.
                Update update = updateList.Find((upd) => upd.Name == name && upd.Version > currentVersion);

                if (update != null)
                {
                    version = update.Version.ToString();
                    return true;
                }
            }

            return false;
        }
    }
}
