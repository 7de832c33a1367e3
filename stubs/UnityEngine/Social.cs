// Stand-in for the Unity engine: the social (games services) API, with no service behind it.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string userName { get; }
        string id { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    // Sign-in fails; reports answer false; the UI calls only log what was asked.
    public static class Social
    {
        class LocalUser : ILocalUser
        {
            public bool authenticated { get { return false; } }
            public string userName { get { return ""; } }
            public string id { get { return "0"; } }
            public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
        }

        static readonly ILocalUser _localUser = new LocalUser();
        public static ILocalUser localUser { get { return _localUser; } }
        public static void ShowLeaderboardUI() { Debug.Log("Social.ShowLeaderboardUI()"); }
        public static void ShowAchievementsUI() { Debug.Log("Social.ShowAchievementsUI()"); }
        public static void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
    }
}
