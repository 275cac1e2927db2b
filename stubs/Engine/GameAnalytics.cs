/*
 * Stand-in for the GameAnalytics SDK (GameAnalyticsSDK). It only prints the design event.
 */
using UnityEngine;

namespace GameAnalyticsSDK {
    public static class GameAnalytics {
        public static void NewDesignEvent(string eventName, float eventValue) {
            Debug.Log("[gameanalytics event] " + eventName + " " + eventValue);
        }
    }
}
