/*
 * Stand-in for the TNet SDK (TNetSdk). The scripts only import the namespace; this marker type is
 * all there is, so that the namespace exists. It does nothing.
 */
namespace TNetSdk {
    public static class TNetSdkMarker { }
}
