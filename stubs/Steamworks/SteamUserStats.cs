// Stand-in for Steamworks.NET (the store's achievements): records which achievements are unlocked.
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public static class SteamUserStats
    {
        static readonly HashSet<string> unlocked = new HashSet<string>();
        static SteamUserStats() => Engine.onReset += unlocked.Clear;

        public static bool SetAchievement(string name) { unlocked.Add(name); return true; }
        public static bool GetAchievement(string name, out bool achieved) { achieved = unlocked.Contains(name); return true; }
        public static bool ClearAchievement(string name) { unlocked.Remove(name); return true; }
        /// <summary>
        /// Nothing is uploaded here, whereas Steamworks sends the stored stats and achievements to
        /// Steam.
        /// </summary>
        public static bool StoreStats() => true;
    }
}
