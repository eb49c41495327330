/*
 * Exercises the title scene through Commands on simulated time. Each executed line returns the
 * printed screen, which shows() searches line by line by prefix. The constructor gives each test
 * its own preferences file, removes the offline and Facebook variables, logs out and loads the
 * title. restart resets the engine and reloads the scene, so calling it mid-test checks what
 * survives in the preferences file. The assembly attribute runs tests one at a time, as they share
 * static engine state, environment variables and the console.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Facebook.Unity;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The title screen's jobs and rules, run through the host's scenes and commands in simulated time.</summary>
public class TitleTests : IDisposable {

    /// <summary>
    /// Object path prefixes for the title and profile layouts, as printed on the screen.
    /// </summary>
    const string TITLE = "TitleScene/TitleLayout/";
    const string PROFILE = "TitleScene/ProfileLayout/";
    readonly string mPrefs = Path.GetTempFileName();
    /// <summary>
    /// With real time off, a "wait" command advances simulated time instead of sleeping.
    /// </summary>
    readonly Commands mCmd = new Commands { mRealTime = false };
    string mScreen;

    public TitleTests() {
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", mPrefs);
        // Setting a variable to null removes it, so each test starts online and signed out unless
        // it sets them again.
        Environment.SetEnvironmentVariable("UNITY_OFFLINE", null);
        Environment.SetEnvironmentVariable("FACEBOOK_USER", null);
        FB.LogOut();
        Scenes.register();
        restart();
    }

    public void Dispose() {
        Engine.reset();
        File.Delete(mPrefs);
    }

    void restart() {
        Engine.reset();
        Application.LoadLevel("TitleScene");
        // An empty command only prints the screen, refreshing mScreen after the load.
        run("");
    }

    string run(params string[] lines) {
        foreach (string line in lines) {
            mScreen = mCmd.execute(line);
            // Every step fails the test if the printed screen contains "error".
            Assert.DoesNotContain("error", mScreen);
        }
        return mScreen;
    }

    bool shows(string line) {
        // Prefix matching means shows(TITLE) is true for any line under the title layout.
        return mScreen.Split('\n').Any(l => l.StartsWith(line));
    }

    void toTitle() {
        // Escape closes the profile layout shown on launch; the empty command refreshes the
        // screen.
        run("key Escape", "");
        Assert.True(shows(TITLE + "profileName"));
    }

    [Fact]
    public void firstLaunchShowsProfileSelectorWithRandomAvatar() {
        // Reads the avatar number from the picture path and expects that avatar, and only that
        // one, marked as selected.
        Match pic = Regex.Match(mScreen, PROFILE + @"pic avatars/(\d+)");
        Assert.True(pic.Success);
        Assert.True(shows(PROFILE + "avatars/avatar" + pic.Groups[1].Value + "/selected selected"));
        Assert.Single(Regex.Matches(mScreen, "/selected selected"));
        Assert.False(shows(TITLE));
    }

    [Fact]
    public void pickedAvatarAndNameShowOnTitle() {
        run(PROFILE + "avatars/avatar5 onProfilePictureSelected", "type " + PROFILE + "name Alice", PROFILE + "continue onContinue");
        Assert.True(shows(TITLE + "profilePic avatars/5"));
        Assert.True(shows(TITLE + "profileName \"Alice\""));
        Assert.False(shows(PROFILE));
    }

    [Fact]
    public void firstPlayShowsProfileDialogOnce() {
        toTitle();
        // The first play opens the profile dialog. Choosing female stores avatar "0f", and a
        // second play must not show the dialog again.
        run(TITLE + "play play", "wait 0.5");
        Assert.True(shows("TitleScene/ProfileDlg/dlg/male"));
        run("TitleScene/ProfileDlg/dlg/female onProfileSelected", "wait 0.5");
        Assert.False(shows("TitleScene/ProfileDlg"));
        Assert.Equal("0f", PreferenceManager.playerAvatar);
        run(TITLE + "play play", "wait 0.5");
        Assert.False(shows("TitleScene/ProfileDlg"));
    }

    [Fact]
    public void soundTogglesFlipIconsAndMusic() {
        toTitle();
        // The trailing space separates the plain "Sound " icon from "Sound_Off".
        Assert.True(shows(TITLE + "SoundToggle/sound Sound "));
        Assert.True(shows("SoundMgr/bg playing music0"));
        run(TITLE + "SoundToggle/sound toggleBG", TITLE + "SoundToggle/sfx toggleSfx");
        Assert.True(shows(TITLE + "SoundToggle/sound Sound_Off"));
        Assert.True(shows(TITLE + "SoundToggle/sfx Sfx_Off"));
        // With music off, the background music line disappears; switching it back on plays music0
        // again.
        Assert.False(shows("SoundMgr/bg"));
        run(TITLE + "SoundToggle/sound toggleBG");
        Assert.True(shows(TITLE + "SoundToggle/sound Sound "));
        Assert.True(shows("SoundMgr/bg playing music0"));
    }

    [Fact]
    public void facebookLoginAndLogoutChangeNameAndPicture() {
        // FACEBOOK_USER is given as id:name for the simulated login.
        Environment.SetEnvironmentVariable("FACEBOOK_USER", "4711:Zoe");
        toTitle();
        run(TITLE + "facebook onFBBtnTap", "wait 0.2");
        Assert.True(shows(TITLE + "profileName \"Zoe\""));
        // The picture line must hold the Graph picture address containing that user id.
        Assert.Contains("graph.facebook.com/4711", mScreen.Split('\n').First(l => l.StartsWith(TITLE + "profilePic")));
        run(TITLE + "facebook onFBBtnTap");
        // Logging out returns the name to "Guest" and the picture to the stored avatar.
        Assert.True(shows(TITLE + "profileName \"Guest\""));
        Assert.True(shows(TITLE + "profilePic avatars/" + PreferenceManager.profileID));
    }

    [Fact]
    public void aSignedOutLaunchKeepsTheProfileChosenByHand() {
        run(PROFILE + "avatars/avatar5 onProfilePictureSelected", "type " + PROFILE + "name Alice", PROFILE + "continue onContinue");
        // The child inherits PLAYERPREFS_FILE, so it launches signed out on this test's
        // preferences file. ReadToEnd returns once it has quit.
        ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"));
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        Process launch = Process.Start(info);
        launch.StandardInput.WriteLine("quit");
        launch.StandardOutput.ReadToEnd();
        restart();
        // After the signed-out launch, the hand-chosen picture and name flags must still be set.
        Assert.True(PreferenceManager.isProfilePicChanged);
        Assert.True(PreferenceManager.isProfileNameChanged);
    }

    [Fact]
    public void escapeClosesLayoutThenDialogThenQuits() {
        // Escape works from the inside out: first the profile layout, then the open dialog, and
        // only then quitting.
        run("key Escape");
        Assert.False(shows(PROFILE));
        Assert.False(Engine.isQuit);
        run(TITLE + "multiplayer onPlayMultiplayer", "wait 0.5");
        Assert.True(shows("TitleScene/SelectPlayersDlg/dlg/players2 on"));
        run("key Escape");
        Assert.False(shows("TitleScene/SelectPlayersDlg"));
        Assert.False(Engine.isQuit);
        run("key Escape");
        Assert.True(Engine.isQuit);
    }

    [Fact]
    public void offlineMultiplayerAndFriendsShowNoInternet() {
        // UNITY_OFFLINE makes both online buttons show the no-internet dialog, and friends play
        // never opens the private room dialog.
        Environment.SetEnvironmentVariable("UNITY_OFFLINE", "1");
        toTitle();
        run(TITLE + "multiplayer onPlayMultiplayer", "wait 0.5");
        Assert.True(shows("TitleScene/NoInternetDlg/dlg/msg"));
        run("TitleScene/NoInternetDlg/dlg/ok onHideNoInternetDlg", "wait 0.5");
        Assert.False(shows("TitleScene/NoInternetDlg"));
        run(TITLE + "friends onPlayWithFriends", "wait 0.5");
        Assert.True(shows("TitleScene/NoInternetDlg/dlg/msg"));
        Assert.False(shows("TitleScene/PrivateRoomDlg"));
    }

    [Fact]
    public void joinCodeLoadsSceneOfItsLastDigit() {
        toTitle();
        run(TITLE + "friends onPlayWithFriends", "wait 0.5", "TitleScene/PrivateRoomDlg/dlg/join onShowJoinRoomDlg", "wait 0.5");
        // A four-character code is refused and the dialog stays; a five-character one ending in 2
        // loads a game with seats 0 and 1 only.
        run("type TitleScene/JoinRoomDlg/dlg/code K7QX", "TitleScene/JoinRoomDlg/dlg/join onJoinPrivateRoom");
        Assert.True(shows("TitleScene/JoinRoomDlg"));
        run("type TitleScene/JoinRoomDlg/dlg/code K7QX2", "TitleScene/JoinRoomDlg/dlg/join onJoinPrivateRoom");
        Assert.True(shows("seat1/"));
        Assert.False(shows("seat2/"));
        Assert.Equal("K7QX2", Constants.PRIVATE_ROOM_CODE);
    }

    [Fact]
    public void adsAreRequestedShownAndRewardOnce() {
        // Counts events raised through the static AdHelper events and captures console output to
        // read the ad log lines. The finally block restores both, so later tests are unaffected.
        int closed = 0, rewards = 0;
        Action onClosed = () => closed++, onReward = () => rewards++;
        StringWriter log = new StringWriter();
        TextWriter stdout = Console.Out;
        AdHelper.onInterstialAdClosed += onClosed;
        AdHelper.onRewardChips += onReward;
        Console.SetOut(log);
        try {
            // No banner is requested during the first 4.5 s; by 5.5 s both the banner and the
            // interstitial have been.
            run("wait 4.5");
            Assert.DoesNotContain("Ads: banner", log.ToString());
            run("wait 1");
            Assert.Contains("Ads: banner", log.ToString());
            Assert.Contains("Ads: interstitial", log.ToString());
            // Showing one interstitial raises one close event, and one rewarded video grants one
            // reward.
            run("AdHelper ShowInterstitial");
            Assert.Equal(1, closed);
            run("AdHelper RequestRewardVideoAds", "AdHelper ShowRewardAds");
            Assert.Equal(1, rewards);
        } finally {
            Console.SetOut(stdout);
            AdHelper.onInterstialAdClosed -= onClosed;
            AdHelper.onRewardChips -= onReward;
        }
    }

    // ---------------------------------------------------------------- rules
    [Theory]
    [InlineData("Bob", "Bob")]
    [InlineData("", "Alice")]
    public void profileNameRefusesEmpty(string typed, string kept) {
        // "Alice" is typed first, so an empty second entry leaves "Alice" stored, shown in
        // brackets in the field and on the title.
        run("type " + PROFILE + "name Alice", "type " + PROFILE + "name " + typed);
        Assert.Equal(kept, PreferenceManager.playerName);
        Assert.True(shows(PROFILE + "name [" + kept + "]"));
        run(PROFILE + "continue onContinue");
        Assert.True(shows(TITLE + "profileName \"" + kept + "\""));
    }

    [Theory]
    [InlineData("", 0)]
    [InlineData("ABC2", 0)]
    [InlineData("ABCDE2", 0)]
    [InlineData("ABCD2", 2)]
    [InlineData("ABCD3", 3)]
    [InlineData("ABCD4", 4)]
    public void joinCodeOfFiveCharactersOnly(string code, int players) {
        toTitle();
        run(TITLE + "friends onPlayWithFriends", "wait 0.5", "TitleScene/PrivateRoomDlg/dlg/join onShowJoinRoomDlg", "wait 0.5");
        run("type TitleScene/JoinRoomDlg/dlg/code " + code, "TitleScene/JoinRoomDlg/dlg/join onJoinPrivateRoom");
        // On a refused code the title objects remain; on an accepted one, seat2 appears only for
        // three or four players.
        Assert.Equal(players == 0, shows("TitleScene/"));
        Assert.Equal(players != 0, shows("seat1/"));
        Assert.Equal(players > 2, shows("seat2/"));
        if (players != 0) {
            Assert.Equal(players, Constants.NUM_OF_PLAYERS);
        }
    }

    [Fact]
    public void preferencesPersistAcrossRestart() {
        run(PROFILE + "avatars/avatar7 onProfilePictureSelected", "type " + PROFILE + "name Carol", PROFILE + "continue onContinue");
        // Sound and effects are turned off and play is pressed once, so the profile dialog has
        // been handled before the restart.
        run(TITLE + "SoundToggle/sound toggleBG", TITLE + "SoundToggle/sfx toggleSfx", TITLE + "play play");
        restart();
        // After the restart, the profile layout stays closed and picture, name, both sound icons
        // and silent music all come back from the preferences file.
        Assert.False(shows(PROFILE));
        Assert.True(shows(TITLE + "profilePic avatars/7"));
        Assert.True(shows(TITLE + "profileName \"Carol\""));
        Assert.True(shows(TITLE + "SoundToggle/sound Sound_Off"));
        Assert.True(shows(TITLE + "SoundToggle/sfx Sfx_Off"));
        Assert.False(shows("SoundMgr/bg"));
        run(TITLE + "play play", "wait 0.5");
        Assert.False(shows("TitleScene/ProfileDlg"));
    }
}
