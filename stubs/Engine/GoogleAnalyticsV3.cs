/*
 * Stand-in for the Google Analytics plugin (class GoogleAnalyticsV3). Its instance is there from
 * the start; LogScreen only prints the screen name.
 */
using UnityEngine;

public class GoogleAnalyticsV3 {
    public static GoogleAnalyticsV3 instance = new GoogleAnalyticsV3();

    public static GoogleAnalyticsV3 getInstance() {
        return instance;
    }

    public void LogScreen(string title) {
        Debug.Log("[google analytics screen] " + title);
    }
}
