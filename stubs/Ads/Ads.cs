// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): every load succeeds at once with a blank ad; Show closes it at once.
#pragma warning disable CS0067
using System;
using UnityEngine;

namespace GoogleMobileAds.Api {
public enum AdPosition { Bottom }

public class AdSize {
    public static readonly AdSize SmartBanner = new AdSize();
}

public class AdRequest {
    public class Builder {
        public AdRequest Build() { return new AdRequest(); }
    }
}

public class AdFailedToLoadEventArgs : EventArgs { public string Message { get; set; } }
public class Reward : EventArgs {
    public double Amount { get; set; }
}

public class BannerView {
    string mId;
    public BannerView(string adUnitId, AdSize adSize, AdPosition position) { mId = adUnitId; }
    public void LoadAd(AdRequest request) {
        Debug.Log("Ads: banner " + mId + " loaded (blank)");
    }
}

public class InterstitialAd {
    public event EventHandler<EventArgs> OnAdLoaded;
    public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
    public event EventHandler<EventArgs> OnAdClosed;
    string mId;
    bool mLoaded;
    public InterstitialAd(string adUnitId) { mId = adUnitId; }
    /// <summary>
    /// Loading succeeds synchronously here and raises OnAdLoaded before returning, whereas the real
    /// SDK loads over the network and raises it later.
    /// </summary>
    public void LoadAd(AdRequest request) {
        mLoaded = true;
        Debug.Log("Ads: interstitial " + mId + " loaded (blank)");
        OnAdLoaded?.Invoke(this, EventArgs.Empty);
    }
    public bool IsLoaded() { return mLoaded; }
    public void Destroy() { mLoaded = false; }
    public void Show() {
        if (!mLoaded) return;
        mLoaded = false;
        Debug.Log("Ads: interstitial " + mId + " shown and closed");
        // OnAdClosed fires at once here; the real SDK fires it only after the user dismisses the
        // ad.
        OnAdClosed?.Invoke(this, EventArgs.Empty);
    }
}

public class RewardBasedVideoAd {
    public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();
    public event EventHandler<EventArgs> OnAdLoaded;
    public event EventHandler<Reward> OnAdRewarded;
    public event EventHandler<EventArgs> OnAdClosed;
    bool mLoaded;
    string mId;
    RewardBasedVideoAd() { }
    public void LoadAd(AdRequest request, string adUnitId) {
        mLoaded = true;
        mId = adUnitId;
        Debug.Log("Ads: rewarded video " + adUnitId + " loaded (blank)");
        OnAdLoaded?.Invoke(this, EventArgs.Empty);
    }
    public void Show() {
        if (!mLoaded) return;
        mLoaded = false;
        Debug.Log("Ads: rewarded video " + mId + " shown, rewarded and closed");
        OnAdRewarded?.Invoke(this, new Reward { Amount = 1 });
        OnAdClosed?.Invoke(this, EventArgs.Empty);
    }
}
}
