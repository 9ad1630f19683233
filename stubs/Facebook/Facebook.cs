// Stand-in for the Facebook SDK, a sign-in service and server that cannot be reached here: it asks
// nobody and grants what is asked, and a photo post writes the form's image into the app data
// folder's Facebook/ folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
    }

    public enum HttpMethod
    {
        POST
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public List<string> Permissions { get; internal set; }
    }

    public static class FB
    {
        private class Result : ILoginResult, IGraphResult
        {
            public string Error { get; set; }
            public bool Cancelled { get; set; }
        }

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init()
        {
            IsInitialized = true;
            Debug.Log("[facebook] initialized");
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            LogIn(new List<string> { "public_profile" }, permissions, callback);
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            LogIn(IsLoggedIn ? AccessToken.CurrentAccessToken.Permissions : new List<string>(), permissions, callback);
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            Debug.Log("[facebook] logged out");
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData)
        {
            Result result = new Result();
            if (!IsLoggedIn || !AccessToken.CurrentAccessToken.Permissions.Contains("publish_actions"))
            {
                result.Error = "posting to " + query + " needs the publish_actions permission";
                Debug.Log("[facebook] " + result.Error);
            }
            else
            {
                string folder = Path.Combine(Application.persistentDataPath, "Facebook");
                Directory.CreateDirectory(folder);
                string file = Path.Combine(folder, DateTime.Now.Ticks + Path.GetExtension(formData.m_FileName));
                File.WriteAllBytes(file, formData.m_Contents);
                Debug.Log("[facebook] posted to " + query + ": " + file);
            }
            callback(result);
        }

        private static void LogIn(List<string> granted, IEnumerable<string> asked, FacebookDelegate<ILoginResult> callback)
        {
            granted = granted.Union(asked ?? new string[0]).ToList();
            AccessToken.CurrentAccessToken = new AccessToken { Permissions = granted };
            Debug.Log("[facebook] logged in with " + string.Join(", ", granted));
            callback(new Result());
        }
    }
}
