// Stand-ins for the ad and analytics SDKs (ADBrix, Tapjoy, DirectTap): each call prints one line of
// what it was asked, and a view that is shown closes at once, raising its closed event.
using System;
using UnityEngine;

public class ADBrixManager
{
    public static ADBrixManager Instance { get; } = new ADBrixManager();
    public static event Action onClosedOfferwall;
    public static event Action OnClosedCoupon;

    internal static void Say(string sdk, string call, params string[] args) => Debug.Log($"[{sdk}] {call}({string.Join(", ", args)})");

    public void Retention(string activity) => Say("ADBrix", "Retention", activity);
    public void Retention(string activity, string sub) => Say("ADBrix", "Retention", activity, sub);
    public void FirstTimeExperience(string activity) => Say("ADBrix", "FirstTimeExperience", activity);
    public void SetUserId(string userId) => Say("ADBrix", "SetUserId", userId);
    public void ShowAD(string placement) => Say("ADBrix", "ShowAD", placement);

    public void ShowOfferall()
    {
        Say("ADBrix", "ShowOfferall");
        onClosedOfferwall?.Invoke();
    }

    public void ShowCouponDialog()
    {
        Say("ADBrix", "ShowCouponDialog");
        OnClosedCoupon?.Invoke();
    }
}

public enum TapjoyViewType { OFFERWALL }

public static class TapjoyPlugin
{
    public static event Action<TapjoyViewType> viewClosed;

    /// <summary>
    /// Connects nowhere and ignores secretKey, whereas the real plugin uses both to connect to the
    /// Tapjoy service.
    /// </summary>
    public static void RequestTapjoyConnect(string appId, string secretKey) => ADBrixManager.Say("Tapjoy", "RequestTapjoyConnect", appId);
    public static void SetUserID(string userId) => ADBrixManager.Say("Tapjoy", "SetUserID", userId);

    public static void ShowOffers()
    {
        ADBrixManager.Say("Tapjoy", "ShowOffers");
        viewClosed?.Invoke(TapjoyViewType.OFFERWALL);
    }
}

public static class DirectTapPluginAndroid
{
    public static class Icon
    {
        public static void Dismiss() => ADBrixManager.Say("DirectTap", "Icon.Dismiss");
    }

    public class Starter
    {
        readonly string appId;
        public Starter(string appId) => this.appId = appId;
        public Starter SetFullScreenOrientation(int orientation) => this;
        public void Start() => ADBrixManager.Say("DirectTap", "Starter.Start", appId);
    }

    public class FinishScreen
    {
        public FinishScreen SetNoWait(bool noWait) => this;
        public void Show() => ADBrixManager.Say("DirectTap", "FinishScreen.Show");
    }

    public class Banner
    {
        string position;
        public Banner SetBannerPosition(string position) { this.position = position; return this; }
        public void Show() => ADBrixManager.Say("DirectTap", "Banner.Show", position);
    }
}
