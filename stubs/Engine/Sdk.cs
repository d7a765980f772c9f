// Stand-in for the ad/analytics/cross-promotion SDK (welvabex, AssemblyCSharp): every call succeeds at once and is logged.
using System;
using UnityEngine;

namespace welvabex
{
    /// <summary>
    /// Callbacks run synchronously inside the call that takes them. Promoted-app icon paths are
    /// built from GAME_SERVER_URL, which falls back to a local address and always ends in a slash.
    /// </summary>
    public delegate void OpenAdResultCallback(bool isSuccess);
    public delegate void OnAdRewardCallback();
    public delegate void OnAdCloseCallback();
    public delegate void OnJumpReturnCallback();

    public interface IPromoteAppData
    {
        string getIconPath();
        void open();
    }

    internal static class SdkConfig
    {
        // The same setting the game uses for its server.
        internal static string ServerUrl
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
                if (string.IsNullOrEmpty(url)) url = "http://127.0.0.1:8800/";
                return url.EndsWith("/") ? url : url + "/";
            }
        }
    }

    public static class LyAds
    {
        // Reports success, then the reward, then the close.
        public static void openAd(string id, OpenAdResultCallback callback, OnAdRewardCallback reward = null, OnAdCloseCallback close = null)
        {
            Debug.Log("[SDK] openAd " + id);
            callback?.Invoke(true);
            reward?.Invoke();
            close?.Invoke();
        }
        public static bool isAdReady(string id) => true;
        public static void closeAllBannerAd() => Debug.Log("[SDK] closeAllBannerAd");
    }

    public static class LyAnalytics
    {
        public static void eventNum(string eventName) => Debug.Log("[SDK] event " + eventName);
    }

    public static class LyGames
    {
        public static IPromoteAppData fetchPromotAppData(string slot) => new AssemblyCSharp.PromoteAppData(slot);
    }

    public static class GaltaBex
    {
        public static void openComment(OnJumpReturnCallback callback)
        {
            Debug.Log("[SDK] openComment");
            callback?.Invoke();
        }
    }
}

namespace AssemblyCSharp
{
    public class PromoteAppData : welvabex.IPromoteAppData
    {
        readonly string slot;
        public PromoteAppData(string slot) => this.slot = slot;
        public string getIconPath() => welvabex.SdkConfig.ServerUrl + "promo/" + slot + ".png";
        public void open() => Debug.Log("[SDK] open promoted app " + slot);
    }
}
