// Stand-in for the Unity engine: the social (games services) API, answered by a local player.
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
    // Sign-in succeeds on the next frame, as the service answers after its dialog; reports print
    // what is reported and answer true; the UI calls print what was asked.
    public static class Social
    {
        class LocalUser : ILocalUser
        {
            internal bool _authenticated;
            internal Action<bool> _pending;
            public bool authenticated { get { return _authenticated; } }
            public string userName { get { return "Local player"; } }
            public string id { get { return "0"; } }
            public void Authenticate(Action<bool> callback) { _pending += callback; }
        }

        static LocalUser _localUser = new LocalUser();
        public static ILocalUser localUser { get { return _localUser; } }
        public static void ShowLeaderboardUI() { Debug.Log("Social.ShowLeaderboardUI()"); }
        public static void ShowAchievementsUI() { Debug.Log("Social.ShowAchievementsUI()"); }
        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Debug.Log("Social.ReportScore(" + score + ", " + board + ")");
            if (callback != null) callback(true);
        }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Debug.Log("Social.ReportProgress(" + achievementID + ", " + progress + ")");
            if (callback != null) callback(true);
        }

        // Called by the engine at the start of each frame: a sign-in asked on an earlier frame succeeds.
        internal static void _Frame()
        {
            Action<bool> pending = _localUser._pending;
            if (pending == null) return;
            _localUser._pending = null;
            _localUser._authenticated = true;
            Debug.Log("Social: signed in as " + _localUser.userName);
            pending(true);
        }

        // A new run starts signed out.
        internal static void _Reset() { _localUser = new LocalUser(); }
    }
}
