// Stand-ins for the outside mobile SDKs the game calls: analytics (Unity Analytics, Fabric Answers) only log,
// ads (Unity Ads, Ultimate Mobile, Google Mobile Ads) are never ready unless a test says so, sign-in
// (Ultimate Mobile game services) never connects, the app store never takes money, and the remote
// config (TrueApi) reads key=value lines from the file named by TRUEAPI_CONFIG.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string name, IDictionary<string, object> data = null) { Debug.Log("Analytics: " + name); }
        public static void SetUserId(string id) { Debug.Log("Analytics user: " + id); }
    }
}

namespace Fabric.Answers
{
    public static class Answers
    {
        public static void LogCustom(string name, Dictionary<string, object> attributes = null) { UnityEngine.Debug.Log("Answers: " + name); }
        public static void LogLogin(string method, bool? success, Dictionary<string, object> attributes = null) { UnityEngine.Debug.Log("Answers login: " + method + " " + success); }
    }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        static readonly HashSet<string> s_ready = new HashSet<string>();

        /// <summary>Stand-in extra: only a test makes an ad ready.</summary>
        public static void SetReady(string placement, bool ready) { if (ready) s_ready.Add(placement); else s_ready.Remove(placement); }
        public static bool IsReady(string placement) { return s_ready.Contains(placement); }

        public static void Show(string placement, ShowOptions options = null)
        {
            bool shown = s_ready.Remove(placement);
            Debug.Log("Advertisement " + placement + (shown ? " shown" : " not ready"));
            if (options != null && options.resultCallback != null)
                options.resultCallback(shown ? ShowResult.Finished : ShowResult.Failed);
        }
    }
}

public static class GoogleMobileAd
{
    /// <summary>Stand-in: no interstitial is ever loaded unless a test sets it.</summary>
    public static bool IsInterstitialReady { get; set; }
}

public static class UM_AdManager
{
    public static void Init() { UnityEngine.Debug.Log("UM_AdManager: init"); }
    public static void LoadInterstitialAd() { UnityEngine.Debug.Log("UM_AdManager: load interstitial"); }
    public static void ShowInterstitialAd()
    {
        if (!GoogleMobileAd.IsInterstitialReady)
            return;
        GoogleMobileAd.IsInterstitialReady = false;
        UnityEngine.Debug.Log("UM_AdManager: interstitial shown");
    }
}

namespace SA.Common.Pattern
{
    public abstract class Singleton<T> where T : new()
    {
        static T s_instance;
        public static T Instance { get { if (s_instance == null) s_instance = new T(); return s_instance; } }
    }
}

public class UM_GameServiceManager : SA.Common.Pattern.Singleton<UM_GameServiceManager>
{
    public bool IsConnected { get; private set; }
    public void Connect() { UnityEngine.Debug.Log("UM_GameServiceManager: sign-in is not available"); }
    public void ShowAchievementsUI() { UnityEngine.Debug.Log("UM_GameServiceManager: achievements need sign-in"); }
}

namespace TrueApi
{
    public class Core
    {
        public static readonly Core Instance = new Core();

        public int GetCfgInt(string key, int defaultValue)
        {
            string path = Environment.GetEnvironmentVariable("TRUEAPI_CONFIG");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return defaultValue;
            foreach (var line in File.ReadAllLines(path))
            {
                int split = line.IndexOf('=');
                int value;
                if (split > 0 && line.Substring(0, split).Trim() == key && int.TryParse(line.Substring(split + 1).Trim(), out value))
                    return value;
            }
            return defaultValue;
        }
    }
}

namespace AppStore
{
    /// <summary>
    /// Stand-in for the platform app store: lists the products it is given and never takes money;
    /// a purchase is paid only after a test's own call to SetPaid.
    /// </summary>
    public static class Store
    {
        static readonly Dictionary<string, string> s_prices = new Dictionary<string, string>();
        static readonly HashSet<string> s_paid = new HashSet<string>();

        public static readonly List<KeyValuePair<string, string>> PendingPurchases = new List<KeyValuePair<string, string>>();

        public static void Initialize(IDictionary<string, string> products, Action<bool> onInit)
        {
            foreach (var product in products)
                s_prices[product.Key] = product.Value;
            onInit(true);
        }

        public static string GetPrice(string productId)
        {
            string price;
            return s_prices.TryGetValue(productId, out price) ? price : string.Empty;
        }

        public static void Purchase(string productId, Action<bool, string> onResult)
        {
            if (!s_paid.Remove(productId))
            {
                onResult(false, null);
                return;
            }
            string receipt = productId + ":" + Guid.NewGuid().ToString("N");
            PendingPurchases.Add(new KeyValuePair<string, string>(productId, receipt));
            onResult(true, receipt);
        }

        public static void Confirm(string receipt)
        {
            PendingPurchases.RemoveAll(p => p.Value == receipt);
        }

        /// <summary>Only a test calls this: the next purchase of the product is paid.</summary>
        public static void SetPaid(string productId) { s_paid.Add(productId); }
    }
}
