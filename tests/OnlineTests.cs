/*
 * Plays online against a loopback server started on a free port. The constructor points
 * PHOTON_SERVER at that port and loads the title scene in this process. A second process,
 * Host.dll, plays the other seat from commands written to its standard input up front. Frames run
 * in real time with a sleep after each one, so server messages arrive between frames. The child's
 * printed screen is gathered into mOtherScreen and compared with this side's state. Dispose kills
 * the child if it is still running, resets the engine and stops the server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Online play through the loopback server: one game in this process, the other one a child process of
// the start program fed with typed commands. Real-time frames, so that the server's messages come in.
public class OnlineTests : IDisposable {
    /// <summary>
    /// Port 0 lets the system choose a free port, which the constructor reads back from
    /// mServer.port.
    /// </summary>
    private PhotonServer.LoopbackServer mServer = new PhotonServer.LoopbackServer(IPAddress.Loopback, 0);
    private Process mOther;
    private StringBuilder mOtherScreen = new StringBuilder();
    private GameScene mGame;

    public OnlineTests() {
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.GetTempFileName());
        Environment.SetEnvironmentVariable("PHOTON_SERVER", "localhost:" + mServer.port);
        Engine.reset();
        Scenes.register();
        Application.LoadLevel("TitleScene");
        // A condition that is never true turns runUntil into a plain wait, here 0.2 s.
        runUntil(() => false, 0.2f);
    }

    public void Dispose() {
        if (mOther != null && !mOther.HasExited) {
            mOther.Kill(true);
        }
        Engine.reset();
        mServer.stop();
    }

    /// <summary>
    /// Each frame covers 1/30 s and sleeps 33 ms, so simulated time roughly follows the clock. The
    /// condition is checked again after the loop, so false means it timed out.
    /// </summary>
    private bool runUntil(Func<bool> done, float seconds) {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < seconds) {
            Engine.runFrame(1f / 30);
            Thread.Sleep(33);
        }
        return done();
    }

    private void startOther(params string[] commands) {
        // The child inherits this process's environment, including the server port, but gets its
        // own preferences file so the two profiles stay separate.
        ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"));
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        info.Environment["PLAYERPREFS_FILE"] = Path.GetTempFileName();
        mOther = Process.Start(info);
        // Output lines arrive on another thread, hence the lock around the shared builder.
        mOther.OutputDataReceived += (sender, e) => {
            lock (mOtherScreen) {
                mOtherScreen.AppendLine(e.Data);
            }
        };
        mOther.BeginOutputReadLine();
        foreach (string command in commands) {
            mOther.StandardInput.WriteLine(command);
        }
        mOther.StandardInput.Flush();
    }

    // this game creates the 2-player room; the other one joins it by random match
    private void startMatch(params string[] thenAtTheOther) {
        TitleScene title = UnityEngine.Object.FindObjectsOfType<TitleScene>()[0];
        // This side chooses two players and must already be in a room before the child starts, so
        // that the child's random match finds that room.
        title.mSelectPlayerToggles[0].isOn = true;
        title.onNumOfPlayerSelcted();
        Assert.True(runUntil(() => PhotonNetwork.inRoom, 10));
        mGame = UnityEngine.Object.FindObjectsOfType<GameScene>()[0];
        List<string> commands = new List<string> {
            "TitleScene/ProfileLayout/continue onContinue",
            "TitleScene/TitleLayout/multiplayer onPlayMultiplayer",
            "wait 0.5",
            "TitleScene/SelectPlayersDlg/dlg/ok onNumOfPlayerSelcted",
            "wait 4"
        };
        commands.AddRange(thenAtTheOther);
        startOther(commands.ToArray());
        // Seat 1 holding 7 cards on this side shows the deal has arrived, which can take up to 20
        // s.
        Assert.True(runUntil(() => mGame.mPlayers.Count == 2 && mGame.mPlayers[1].mCards.Count == 7, 20));
    }

    private static string face(GameObject card) {
        Card c = card.GetComponent<Card>();
        bool back = c.cardBack.gameObject.activeSelf;
        // Turns the card up so Commands.shown prints its face rather than back, then restores the
        // side it showed before.
        c.turnUpCard(true);
        string shown = Commands.shown(card).Replace(" (dim)", "");
        c.turnUpCard(back == false);
        return shown;
    }

    [Fact]
    public void randomMatchDealsTheSameCardsOnBothSides() {
        // The child only quits after its final four-second wait, so its output is complete once it
        // exits.
        startMatch("quit");
        List<string> otherHand = mGame.mPlayers[1].mCards.ConvertAll(face);
        string discard = face(mGame.mDiscardPile.transform.GetChild(0).gameObject);
        Assert.True(mGame.mPlayers[0].mCards.TrueForAll(c => !c.GetComponent<Card>().cardBack.gameObject.activeSelf));
        Assert.True(otherHand.TrueForAll(c => c != "back"));
        Assert.True(runUntil(() => mOther.HasExited, 20));
        string screen = mOtherScreen.ToString();
        // Keeps only output after the last echoed wait command, which is the screen after the
        // deal.
        screen = screen.Substring(screen.LastIndexOf("> wait 4"));
        List<string> shownThere = new List<string>();
        // Group 1 is the face and group 2 an optional repeat count for collapsed identical lines;
        // a line ending in x2 adds that face twice.
        foreach (Match m in Regex.Matches(screen, @"seat0/hand/Card\(Clone\)#\d+ (\w+ \S+)(?: \(dim\))?(?: x(\d+))?\r?\n")) {
            int count = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 1;
            for (int i = 0; i < count; i++) {
                shownThere.Add(m.Groups[1].Value);
            }
        }
        // Both lists are sorted because hand order may differ between the two sides.
        otherHand.Sort();
        shownThere.Sort();
        Assert.Equal(otherHand, shownThere);
        // On the child, this side's seat appears as seat1 showing seven backs, and the child's own
        // hand is seat0.
        Assert.Contains("seat1/hand/Card(Clone)#0 back x7", screen);
        Assert.Matches(@"discard/Card\(Clone\) " + Regex.Escape(discard) + @"\r?\n", screen);
    }

    [Fact]
    public void aRoomCreatedAtTheFrameTimeOfAnothersStillOpens() {
        // another player waits in a 3-player room it created in a frame as long as ours
        TcpClient other = new TcpClient("localhost", mServer.port);
        // A raw client speaks line-delimited JSON: a greeting, then creating a three-player room
        // whose name includes the frame time formatted as text.
        StreamWriter writer = new StreamWriter(other.GetStream()) { AutoFlush = true };
        writer.WriteLine("{\"op\":\"hello\",\"ver\":\"v2.3\"}");
        writer.WriteLine("{\"op\":\"create\",\"room\":\"CBRoom" + (1f / 30) + "\",\"max\":3,\"props\":{\"UNO\":3}}");
        // The server's first reply line must confirm the join before this side starts looking for
        // a room.
        Assert.Contains("\"joined\"", new StreamReader(other.GetStream()).ReadLine());
        TitleScene title = UnityEngine.Object.FindObjectsOfType<TitleScene>()[0];
        title.mSelectPlayerToggles[0].isOn = true;
        title.onNumOfPlayerSelcted();
        Assert.True(runUntil(() => PhotonNetwork.inRoom, 10));
        other.Close();
    }

    [Fact]
    public void joiningACodeThatNoRoomHasShowsRoomNotFound() {
        // A Commands instance drives this process's own title scene, with no child process
        // involved.
        Commands commands = new Commands();
        commands.execute("TitleScene/ProfileLayout/continue onContinue");
        commands.execute("TitleScene/TitleLayout/friends onPlayWithFriends");
        commands.execute("TitleScene/PrivateRoomDlg/dlg/join onShowJoinRoomDlg");
        commands.execute("wait 0.5");
        commands.execute("type TitleScene/JoinRoomDlg/dlg/code 99992");
        commands.execute("TitleScene/JoinRoomDlg/dlg/join onJoinPrivateRoom");
        // The join is attempted through the server, so the alert can take real time to appear.
        Assert.True(runUntil(() => GameObject.Find("AlertDlg") != null, 10));
        mGame = UnityEngine.Object.FindObjectsOfType<GameScene>()[0];
        Assert.Equal("Room not found", mGame.mAlertText.text);
    }

    [Fact]
    public void chatReachesTheOtherSideShownLiterally() {
        // The child types a message containing markup tags and sends it.
        startMatch("type Chat/panel/input hi <b>Ann</b>", "Chat/panel/send onChatSubmit");
        ChatComp chat = mGame.mChatComp;
        Assert.True(runUntil(() => chat.mChatArea.text.Contains("Ann"), 20));
        // The sender's name and text are wrapped in noparse, so the tags show literally and are
        // not applied as formatting.
        Assert.Contains("\n<align=left><#f1ff6f><b><noparse>" + mGame.mPlayers[1].mName + "</noparse></b>: <noparse>hi <b>Ann</b></noparse></color></align>", chat.mChatArea.text);
        Assert.True(chat.mTicker.activeSelf);
        // One received message sets the unread ticker to 1.
        Assert.Equal("1", chat.mTicker.transform.Find("count").GetComponent<Text>().text);
    }

    [Fact]
    public void twoContinueRequestsInOneResultRoundDealOnce() {
        startMatch();
        Assert.True(runUntil(() => mGame.mCurPlayerIndex == 0, 10));
        List<GameObject> hand = mGame.mPlayers[0].mCards;
        // Cuts this side's hand to one card coloured to match the discard, so playing it wins the
        // round.
        hand.GetRange(1, hand.Count - 1).ForEach(c => UnityEngine.Object.Destroy(c));
        hand.RemoveRange(1, hand.Count - 1);
        hand[0].GetComponent<Card>().COLOR = mGame.DROPPED_CARD_COLOR;
        mGame.setTurn();
        hand[0].GetComponent<Card>().onTap();
        Assert.True(mGame.mResultScreen.gameObject.activeSelf);
        runUntil(() => false, 0.2f);
        // Two continue requests in the same result round must still produce only one deal.
        mGame.onContinue();
        mGame.onContinue();
        // Another 1 s of frames lets any duplicate deal arrive before counting: 39 = 54 − 2 × 7 −
        // 1 discard.
        Assert.True(runUntil(() => mGame.mCurPlayerIndex == 0 && mGame.mPlayers[1].mCards.Count > 0, 20));
        runUntil(() => false, 1);
        Assert.Equal(39, mGame.mDeck.mCardRoot.transform.childCount);
        Assert.All(mGame.mPlayers, p => Assert.Equal(7, p.mCards.Count));
    }
}
