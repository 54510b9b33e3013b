/*
 * Holds one blacklist line and checks whether it has the accepted key shape.
 */
using System.Text.RegularExpressions;

namespace UpdateManager
{
    public class BlacklistEntry
    {
        private string _entry;
        public string Entry
        {
            get { return _entry; }
            set { _entry = value; }
        }

        public BlacklistEntry(string entry = null)
        {
            Entry = entry;
        }

        public bool Valid()
        {
            return Valid(this.Entry);
        }

        public static bool Valid(string entry)
        {
            // The pattern accepts exactly eight uppercase letters from G to Z and nothing else.
            // "GHIJKLMN" passes, while "ghijklmn" and "ABCDEFGH" fail. A null entry makes IsMatch
            // throw.
            Regex blacklistPassword = new Regex("^[GHIJKLMNOPQRSTUVWXYZ]{8}$");

            if (blacklistPassword.IsMatch(entry))
            {
                return true;
            }
            return false;
        }
    }
}
