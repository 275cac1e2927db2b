/*
 * Stand-in for Unity IAP (UnityEngine.Purchasing). The scripts only import the namespace; this
 * marker type is all there is, so that the namespace exists. It does nothing.
 */
namespace UnityEngine.Purchasing {
    public static class PurchasingMarker { }
}
