using System;
using UnityEngine;
using GoogleMobileAds.Api;

public class AdHelper : MonoBehaviour {

    public static AdHelper myInstance;

    private bool mIsAdmobInterStialReady;
    private bool mIsChartboostInterstitialReady;
    private int AD_ADMOB = 0;
    private int AD_CHATBOOST = 1;
    private int mNextAd;

    public string ADMOB_IOS_BANNER_ID = "";
    public string ADMOB_IOS_INTER_ID = "";
    private const string ADMOB_IOS_REWARD_ID = "YOUR_ADMOB_IOS_REWARD_ID";

    public string ADMOB_ANDROID_BANNER_ID = "";
    public string ADMOB_ANDROID_INTER_ID = "";
    private const string ADMOB_ANDROID_REWARD_ID = "";

    private const string CHART_APP_ID = "YOUR_CHARTBOOST_APP_ID";
    private const string CHART_APP_SIG = "YOUR_CHARTBOOST_APP_SIGNATURE";

    private const string VUNGLE_ANDROID_ID = "YOUR_VUNGLE_ANDROID_APP_ID";
    private const string VUNGLE_IOS_ID = "YOUR_VUNGLE_IOS_APP_ID";

    private string MSG_VUNGLE_AD_AVAILABLE = "onVungleAdAvailable";
    private string MSG_VUNGLE_AD_ENDED = "onVungleAdEnded";
    private string MSG_ADMOB_INTER_CLOSED = "onAdmobInterClosed";
    private string MSG_CHART_INTER_CLOSED = "onChartboostInterClosed";
    private string MSG_ALL_AD_FAILED = "onAllAdFailed";
    private string MSG_INTER_AD_READY = "onInterStitialAdReady";

    public static event Action onRewardChips = delegate { };
    public static event Action onRewardAdsReady = delegate { };
    public static event Action onInterstialAdClosed = delegate { };

    private GameObject mCallback;
    private bool mIsShowBannerOnLoad = true;
    private bool mIsTitleScene;

    private void Awake() {
        if (myInstance == null) {
            myInstance = this;
            DontDestroyOnLoad(gameObject);
        } else {
            Destroy(this.gameObject);
        }
    }

    private void Start() {
        this.Invoke("RequestBanner", 5f);
        this.Invoke("RequestInterstitial", 5f);
    }

    //--------------------------------- bannerAds ---------------------------------------
    BannerView bannerView;
    private void RequestBanner() {
        #if UNITY_EDITOR
            string adUnitId = "unused";
        #elif UNITY_ANDROID
            string adUnitId = ADMOB_ANDROID_BANNER_ID;
        #elif UNITY_IPHONE
            string adUnitId = ADMOB_IOS_BANNER_ID;
        #else
            string adUnitId = "unexpected_platform";
        #endif

        Debug.Log("" + adUnitId);

        // Create a smart banner at the bottom of the screen.
        AdSize smartSize = AdSize.SmartBanner;
        bannerView = new BannerView(adUnitId, smartSize, AdPosition.Bottom);
        // Load a banner ad.
        bannerView.LoadAd(createAdRequest());
    }

    //----------------------------------------- interAds-------------------------
    InterstitialAd interstitial;
    public void RequestInterstitial() {

        #if UNITY_EDITOR
            string adUnitId = "unused";
        #elif UNITY_ANDROID
            string adUnitId = ADMOB_ANDROID_INTER_ID;
        #elif UNITY_IOS
            string adUnitId = ADMOB_IOS_INTER_ID;
        #else
            string adUnitId = "unexpected_platform";
        #endif

        if (interstitial != null) {
            interstitial.Destroy();
        }
        // Initialize an InterstitialAd.
        interstitial = new InterstitialAd(adUnitId);
        // Called when an ad request has successfully loaded.
        interstitial.OnAdLoaded += HandleInterstitialLoaded;
        // Called when an ad request failed to load.
        interstitial.OnAdFailedToLoad += HandleInterstitialFailedToLoad;
        // Called when the ad is closed.
        interstitial.OnAdClosed += HandleInterstitialClosed;
        // Load the interstitial with the request.
        interstitial.LoadAd(createAdRequest());
    }

    public void ShowInterstitial() {
        if (interstitial != null && interstitial.IsLoaded()) {
            interstitial.Show();
        } else {
            print("Interstitial is not ready yet.");
        }
    }

    private AdRequest createAdRequest() {
        return new AdRequest.Builder().Build();
    }

    //--------------------------------------------------------------RewardedAds-----------------------------------------

    RewardBasedVideoAd rewardAds;
    public bool mIsRewardAdReady;
    bool mIsCallbackSent;
    public void RequestRewardVideoAds() {

        rewardAds = RewardBasedVideoAd.Instance;
        if (rewardAds != null) {

            rewardAds.OnAdClosed += onRewardAdsClosed;
            rewardAds.OnAdLoaded += onRewardAdLoaded;
            rewardAds.OnAdRewarded += onRewarded;
            loadRewardedAds();
        }
    }

    private void loadRewardedAds() {
        if (rewardAds != null) {
            #if UNITY_IOS
                string id = ADMOB_IOS_REWARD_ID;
            #else
                string id = ADMOB_ANDROID_REWARD_ID;
            #endif
            rewardAds.LoadAd(this.createAdRequest(), id);
        }
    }

    public void ShowRewardAds() {
        if (rewardAds != null) {
            mIsCallbackSent = false;
            mIsRewardAdReady = false;
            rewardAds.Show();
        }
    }

    public void onRewardAdsClosed(object sender, EventArgs args) {
        Debug.Log("reward ad closed");
        loadRewardedAds();
    }

    public void onRewardAdLoaded(object sender, EventArgs args) {
        Debug.Log("reward ad loaded");
        mIsRewardAdReady = true;
        if (onRewardAdsReady != null) {
            onRewardAdsReady();
        }
    }

    public void onRewarded(object sender, Reward reward) {
        Debug.Log("on rewarded: " + reward.Amount);
        if (onRewardChips != null && !mIsCallbackSent) {
            mIsCallbackSent = true;
            onRewardChips();
        }
    }

    #region Banner callback handlers

    public void HandleAdLoaded(object sender, EventArgs args) {
        MonoBehaviour.print("HandleAdLoaded event received.");
    }

    public void HandleAdFailedToLoad(object sender, AdFailedToLoadEventArgs args) {
        MonoBehaviour.print("HandleFailedToReceiveAd event received with message: " + args.Message);
    }

    public void HandleAdOpened(object sender, EventArgs args) {
        MonoBehaviour.print("HandleAdOpened event received");
    }

    void HandleAdClosing(object sender, EventArgs args) {
        MonoBehaviour.print("HandleAdClosing event received");
    }

    public void HandleAdClosed(object sender, EventArgs args) {
        MonoBehaviour.print("HandleAdClosed event received");
    }

    public void HandleAdLeftApplication(object sender, EventArgs args) {
        MonoBehaviour.print("HandleAdLeftApplication event received");
    }

    #endregion

    #region Interstitial callback handlers

    public void HandleInterstitialLoaded(object sender, EventArgs args) {
        MonoBehaviour.print("HandleInterstitialLoaded event received.");
    }

    public void HandleInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs args) {
        MonoBehaviour.print("HandleInterstitialFailedToLoad event received with message: " + args.Message);
    }

    public void HandleInterstitialOpened(object sender, EventArgs args) {
        MonoBehaviour.print("HandleInterstitialOpened event received");
    }

    void HandleInterstitialClosing(object sender, EventArgs args) {
        MonoBehaviour.print("HandleInterstitialClosing event received");
    }

    public void HandleInterstitialClosed(object sender, EventArgs args) {
        MonoBehaviour.print("HandleInterstitialClosed event received");
        this.RequestInterstitial();
        if (onInterstialAdClosed != null) {
            onInterstialAdClosed();
        }
    }

    public void HandleInterstitialLeftApplication(object sender, EventArgs args) {
        MonoBehaviour.print("HandleInterstitialLeftApplication event received");
    }

    #endregion

    public bool isIPad() {
        return false;
    }

}
