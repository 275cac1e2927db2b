/*
 * Stand-in for Unity Ads (UnityEngine.Advertisements). Every placement is ready; Show only prints
 * the placement, and on a later frame reports ShowResult.Finished to the caller's resultCallback.
 */
using System;

namespace UnityEngine.Advertisements {
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement {
        public static bool IsReady(string placementId) {
            return true;
        }

        public static void Show(string placementId, ShowOptions options) {
            Debug.Log("[ad shown] " + placementId);
            GameObject go = new GameObject("AdResult");
            go.AddComponent<AdResult>().options = options;
        }
    }

    // Hands the result over in its first Update, then removes itself.
    internal class AdResult : MonoBehaviour {
        public ShowOptions options;

        void Update() {
            if (options != null && options.resultCallback != null) {
                options.resultCallback(ShowResult.Finished);
            }
            Destroy(gameObject);
            enabled = false;
        }
    }
}
