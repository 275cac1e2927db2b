/*
 * Stand-in for the Facebook SDK (Facebook.Unity). It only prints: LogAppEvent prints the event, and
 * the sign-in asks nobody: it answers at once with a user made from this device's name (a stable
 * numeric id that never starts with 999, the guest prefix, and the token "token-" + device).
 */
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity {
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult {
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult {
        AccessToken AccessToken { get; }
    }

    public class AccessToken {
        public string UserId { get; set; }
        public string TokenString { get; set; }
    }

    public static class FB {
        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null) {
            Debug.Log("[facebook event] " + logEvent + " " + valueToSum);
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback) {
            string device = SystemInfo.deviceUniqueIdentifier;
            // FNV-1a over the device name, so the same device always gets the same id.
            ulong hash = 14695981039346656037UL;
            foreach (char c in device) {
                hash = (hash ^ c) * 1099511628211UL;
            }
            LoginResult result = new LoginResult();
            result.AccessToken = new AccessToken();
            result.AccessToken.UserId = "10" + (hash % 10000000000000UL).ToString("D13");
            result.AccessToken.TokenString = "token-" + device;
            Debug.Log("[facebook login] " + result.AccessToken.UserId);
            callback(result);
        }

        private class LoginResult : ILoginResult {
            public AccessToken AccessToken { get; set; }
            public string Error { get { return null; } }
            public bool Cancelled { get { return false; } }
        }
    }
}
