/*
 * Exposes a COM class for key checks and update checks. Each call builds a fresh list, so every
 * check does its own download or disk fallback. A result combines the lookup outcome with whether
 * the data came from the saved copy, and is cast to int for COM callers.
 */
using System.Runtime.InteropServices;
using System;

namespace UpdateManager
{
    /// <summary>
    /// Values of zero or more mean an update was found, and negative values mean none was found. 0
    /// and -1 come from a live download, while 1 and -2 come from the saved copy.
    /// </summary>
    public enum UpdateCheckResult
    {
        AVAILABLE = 0,
        NOT_AVAILABLE = -1,
        NOT_AVAILABLE_CACHED = -2,
        AVAILABLE_CACHED = 1
    }

    /// <summary>
    /// Values of zero or more mean the key is not blacklisted. The cached variants again mark data
    /// that was read from disk.
    /// </summary>
    public enum BlacklistCheckResult
    {
        VALID = 0,
        NOT_VALID = -1,
        VALID_CACHED = 1,
        NOT_VALID_CACHED = -2
    }

    /// <summary>
    /// With ClassInterfaceType.None, COM clients see only the members of _UpdateManager, and they
    /// reach the class through this ProgId.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("A6C91A75-C3A6-4470-B0EB-4045DB334207")]
    [ProgId("UpdateManager.UpdateManager")]
    public class UpdateManager : _UpdateManager
    {
        public int CheckKey(string key)
        {
            return (int)_CheckKey(key);
        }

        /// <summary>
        /// version is changed in place only when a newer release is found. A version that cannot be
        /// parsed causes an exception that goes out to the caller.
        /// </summary>
        public int CheckUpdate(string name, ref string version)
        {
            return (int)_CheckUpdate(name, ref version);
        }

        private static BlacklistCheckResult _CheckKey(string key)
        {
            Blacklist blacklist = new Blacklist();

            // If the download fails and there is no saved copy, the list is empty, so every key
            // comes back as VALID_CACHED.
            if (blacklist.Find(key))
            {
                if (!blacklist.Cached)
                {
                    return BlacklistCheckResult.NOT_VALID;
                }
                else
                {
                    return BlacklistCheckResult.NOT_VALID_CACHED;
                }
            }
            else
            {
                if (!blacklist.Cached)
                {
                    return BlacklistCheckResult.VALID;
                }
                else
                {
                    return BlacklistCheckResult.VALID_CACHED;
                }
            }
        }

        private static UpdateCheckResult _CheckUpdate(string name, ref string version)
        {
            UpdateList updatelist = new UpdateList();

            if (updatelist.Find(name, ref version))
            {
                if (!updatelist.Cached)
                {
                    return UpdateCheckResult.AVAILABLE;
                }
                return UpdateCheckResult.AVAILABLE_CACHED;
            }
            else
            {
                if (!updatelist.Cached)
                {
                    return UpdateCheckResult.NOT_AVAILABLE;
                }
                return UpdateCheckResult.NOT_AVAILABLE_CACHED;
            }
        }
    }
}
