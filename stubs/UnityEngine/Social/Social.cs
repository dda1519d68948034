// Stand-in for the engine's social platform (Social, UnityEngine.SocialPlatforms, Game Center): nobody is signed in and signing in fails.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool, string> callback);
        bool authenticated { get; }
        string id { get; }
        string userName { get; }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        static readonly ILocalUser s_LocalUser = new NoLocalUser();
        public static ILocalUser localUser { get { return s_LocalUser; } }

        class NoLocalUser : ILocalUser
        {
            public bool authenticated { get { return false; } }
            public string id { get { return ""; } }
            public string userName { get { return ""; } }
            public void Authenticate(Action<bool, string> callback) { callback(false, "No social platform is available."); }
        }
    }
}
