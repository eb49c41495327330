/*
 * Drives local games on simulated frames. Each test resets the engine with a fresh temporary
 * preferences file and a server address at localhost port 1, loads the title scene and starts a
 * game. It then rewrites card faces in place to force the exact turn it checks. playLocal stores
 * mGame, which seat, topOfDrawPile and rigMyTurn all read, so it must run first. Calling it again
 * inside a test replaces mGame with a freshly dealt game. After every test, Dispose fails it if
 * the engine recorded any exception during the frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The game scenes as the start loads them, on simulated frames.
public class GameTests : IDisposable {
    private GameScene mGame;

    /// <summary>
    /// xUnit calls this after each test, so an exception swallowed inside any frame still fails the
    /// test that caused it.
    /// </summary>
    public void Dispose() {
        Assert.Empty(Engine.exceptions);
    }

    /// <summary>
    /// Runs 30 frames of 1/30 s per simulated second, so frames(1) runs 30 frames.
    /// </summary>
    private static void frames(float seconds) {
        for (int i = 0; i < seconds * 30; i++) {
            Engine.runFrame(1f / 30);
        }
    }

    private static TitleScene loadTitle() {
        // Each load gets its own new temporary file, so profile and sound settings saved by an
        // earlier test cannot carry over.
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.GetTempFileName());
        Environment.SetEnvironmentVariable("PHOTON_SERVER", "localhost:1");
        // Reset before registering and loading, so objects left from a previous game do not show
        // up in FindObjectsOfType.
        Engine.reset();
        Scenes.register();
        Application.LoadLevel("TitleScene");
        // A few frames let the scene's objects start before the lookup; indexing [0] throws if no
        // TitleScene exists yet.
        frames(0.1f);
        return UnityEngine.Object.FindObjectsOfType<TitleScene>()[0];
    }

    private GameScene playLocal() {
        loadTitle().onPlayLocal();
        frames(0.1f);
        mGame = UnityEngine.Object.FindObjectsOfType<GameScene>()[0];
        return mGame;
    }

    private Player seat(int seatId) {
        return mGame.mPlayers[seatId];
    }

    private GameObject topOfDrawPile() {
        // The last child of the deck's card root is treated as the top card; with no children,
        // GetChild(-1) throws.
        Transform pile = mGame.mDeck.mCardRoot.transform;
        return pile.GetChild(pile.childCount - 1).gameObject;
    }

    private static void rig(GameObject card, Constants.CARD_COLORS color, int rank, Constants.ACTION_CARDS action) {
        // Only the face fields are overwritten; the card object and its place in hand or pile stay
        // the same.
        Card c = card.GetComponent<Card>();
        c.COLOR = color;
        c.RANK = rank;
        c.ACTION = action;
    }

    // the device's hand: the first card as given, the rest green cards of ranks 1.., on a red 3
    private GameObject rigMyTurn(Constants.CARD_COLORS color, int rank, Constants.ACTION_CARDS action) {
        // The other cards are rigged first and cards[0] last, so a two-card hand still ends with
        // the requested card at index 0.
        List<GameObject> cards = seat(0).mCards;
        for (int i = 1; i < cards.Count; i++) {
            rig(cards[i], Constants.CARD_COLORS.COLOR_GREEN, i, Constants.ACTION_CARDS.None);
        }
        rig(cards[0], color, rank, action);
        mGame.DROPPED_CARD_COLOR = Constants.CARD_COLORS.COLOR_RED;
        mGame.DROPPED_CARD_RANK = 3;
        // setTurn runs after the dropped colour and rank are written, so the device's turn is
        // evaluated against the rigged red 3.
        mGame.setTurn();
        return cards[0];
    }

    [Fact]
    public void localGameRunsToTheResultAndContinues() {
        playLocal();
        Assert.Equal(4, mGame.mPlayers.Count);
        Assert.All(mGame.mPlayers, p => Assert.Equal(7, p.mCards.Count));
        Assert.Equal(0, mGame.mCurPlayerIndex);
        ResultScreen result = mGame.mResultScreen;
        // Plays with no input for up to 90000 frames (3000 simulated seconds) and stops as soon as
        // the result screen is active.
        for (int i = 0; i < 30 * 3000 && !result.gameObject.activeSelf; i++) {
            Engine.runFrame(1f / 30);
        }
        Assert.True(result.gameObject.activeSelf);
        Player winner = mGame.mPlayers.Find(p => p.mCards.Count == 0);
        Assert.Equal(winner.mName, result.mProfileNames[0].text);
        // The remaining three rows must list players by non-decreasing card count; last starts at
        // 0, so any count passes the first check.
        int last = 0;
        for (int i = 1; i < 4; i++) {
            Player p = mGame.mPlayers.Find(pl => pl.mName == result.mProfileNames[i].text);
            Assert.True(p.mCards.Count >= last);
            last = p.mCards.Count;
        }
        mGame.onContinue();
        frames(0.1f);
        Assert.False(result.gameObject.activeSelf);
        Assert.All(mGame.mPlayers, p => Assert.Equal(7, p.mCards.Count));
        Assert.Equal(0, mGame.mCurPlayerIndex);
    }

    [Fact]
    public void multiplayerWithNoServerFallsBackToTheLocalTwoPlayerGame() {
        TitleScene title = loadTitle();
        // Toggle 0 picks two players; with nothing answering at the configured server, the asserts
        // expect a local two-player game after one second.
        title.mSelectPlayerToggles[0].isOn = true;
        title.onNumOfPlayerSelcted();
        frames(1);
        mGame = UnityEngine.Object.FindObjectsOfType<GameScene>()[0];
        Assert.True(Constants.PLAY_LOCAL);
        Assert.Equal(2, mGame.mPlayers.Count);
        Assert.All(mGame.mPlayers, p => Assert.Equal(7, p.mCards.Count));
        Assert.Equal(0, mGame.mCurPlayerIndex);
    }

    [Fact]
    public void actionCardsGiveCardsSkipAndReverse() {
        playLocal();
        rigMyTurn(Constants.CARD_COLORS.COLOR_RED, 12, Constants.ACTION_CARDS.PluseTwo).GetComponent<Card>().onTap();
        // Plus two on seat 0's turn: seat 1 goes from 7 to 9 cards and is skipped, so seat 2 plays
        // next.
        Assert.Equal(9, seat(1).mCards.Count);
        Assert.Equal(2, mGame.mCurPlayerIndex);

        playLocal();
        rigMyTurn(Constants.CARD_COLORS.COLOR_RED, 10, Constants.ACTION_CARDS.Skip).GetComponent<Card>().onTap();
        Assert.True(mGame.mSkipSigns[1].activeSelf);
        Assert.Equal(2, mGame.mCurPlayerIndex);

        playLocal();
        rigMyTurn(Constants.CARD_COLORS.COLOR_RED, 11, Constants.ACTION_CARDS.Reverse).GetComponent<Card>().onTap();
        // Reverse sets the direction to -1, so the turn moves from seat 0 back round to seat 3 of
        // 4.
        Assert.Equal(-1, mGame.mPlayDirection);
        Assert.Equal(3, mGame.mCurPlayerIndex);
    }

    [Fact]
    public void blackCardsTakeTheColourChosenAtTheDeviceOrTheComputersMostHeld() {
        playLocal();
        GameObject plus4 = rigMyTurn(Constants.CARD_COLORS.COLOR_BLACK, 13, Constants.ACTION_CARDS.PlusFour);
        plus4.GetComponent<Card>().onTap();
        // The black card opens the colour dialog and the turn stays at seat 0 until a colour is
        // chosen.
        Assert.True(mGame.mColorDlg.activeSelf);
        Assert.Equal(0, mGame.mCurPlayerIndex);
        mGame.onColorSelected((int)Constants.CARD_COLORS.COLOR_BLUE);
        Assert.Equal(Constants.CARD_COLORS.COLOR_BLUE, mGame.DROPPED_CARD_COLOR);
        // After blue is chosen, seat 1 gets 4 cards (7 to 11) and is skipped, so seat 2 plays
        // next.
        Assert.Equal(11, seat(1).mCards.Count);
        Assert.Equal(2, mGame.mCurPlayerIndex);

        playLocal();
        List<GameObject> cards = seat(1).mCards;
        // Seat 1 holds yellow 5s at indices 0 to 4 and green 5s at 5 and 6; index 0 then becomes
        // the wild, leaving 4 yellow and 2 green. Against the red 3 the wild is its only match,
        // and yellow is the colour it should name.
        for (int i = 0; i < cards.Count; i++) {
            rig(cards[i], i < 5 ? Constants.CARD_COLORS.COLOR_YELLOW : Constants.CARD_COLORS.COLOR_GREEN, 5, Constants.ACTION_CARDS.None);
        }
        rig(cards[0], Constants.CARD_COLORS.COLOR_BLACK, 14, Constants.ACTION_CARDS.Wild);
        rigMyTurn(Constants.CARD_COLORS.COLOR_GREEN, 1, Constants.ACTION_CARDS.None);
        // Seat 0 draws instead of playing, which ends its turn; 1.2 s of frames give seat 1 time
        // to play.
        topOfDrawPile().GetComponent<Card>().onTap();
        frames(1.2f);
        Assert.Equal(Constants.ACTION_CARDS.Wild, mGame.mDiscardPile.transform.GetChild(mGame.mDiscardPile.transform.childCount - 1).GetComponent<Card>().ACTION);
        Assert.Equal(Constants.CARD_COLORS.COLOR_YELLOW, mGame.DROPPED_CARD_COLOR);
        Assert.Equal(2, mGame.mCurPlayerIndex);
    }

    [Fact]
    public void unoCallSavesTheLastCardAndForgettingItIsCaught() {
        playLocal();
        List<GameObject> cards = seat(0).mCards;
        // Trims seat 0 to two cards, removing from the end so the remaining indices stay valid
        // while RemoveAt runs.
        for (int i = cards.Count - 1; i >= 2; i--) {
            UnityEngine.Object.Destroy(cards[i]);
            cards.RemoveAt(i);
        }
        GameObject red = rigMyTurn(Constants.CARD_COLORS.COLOR_RED, 5, Constants.ACTION_CARDS.None);
        Assert.True(mGame.mUNOBtn.activeSelf);
        mGame.onUNOTap();
        red.GetComponent<Card>().onTap();
        // Calling UNO before playing the second-to-last card leaves one card, shows the sign and
        // passes the turn at once.
        Assert.True(mGame.mUNOSigns[0].activeSelf);
        Assert.Single(seat(0).mCards);
        Assert.Equal(1, mGame.mCurPlayerIndex);

        playLocal();
        cards = seat(0).mCards;
        for (int i = cards.Count - 1; i >= 2; i--) {
            UnityEngine.Object.Destroy(cards[i]);
            cards.RemoveAt(i);
        }
        red = rigMyTurn(Constants.CARD_COLORS.COLOR_RED, 5, Constants.ACTION_CARDS.None);
        red.GetComponent<Card>().onTap();
        // Without the call, the penalty takes the hand from 2 to 1 and then up to 3. The turn
        // passes only after the following 1.1 s of frames.
        Assert.Equal(3, seat(0).mCards.Count);
        Assert.False(mGame.mUNOBtn.activeSelf);
        frames(1.1f);
        Assert.Equal(1, mGame.mCurPlayerIndex);
    }

    [Fact]
    public void drawingTakesTheTopCardAndEndsTheTurn() {
        playLocal();
        rigMyTurn(Constants.CARD_COLORS.COLOR_GREEN, 1, Constants.ACTION_CARDS.None);
        GameObject top = topOfDrawPile();
        Assert.True(top.GetComponent<Card>().mIsTappable);
        top.GetComponent<Card>().onTap();
        Assert.Equal(8, seat(0).mCards.Count);
        Assert.Contains(top, seat(0).mCards);
        // The drawn card joins the hand face up, with its back hidden, and the hand grows from 7
        // to 8.
        Assert.False(top.GetComponent<Card>().cardBack.gameObject.activeSelf);
        Assert.Equal(1, mGame.mCurPlayerIndex);
    }

    [Fact]
    public void aLowDrawPileTakesBackTheDiscardPileButItsTopCard() {
        playLocal();
        // Forty simulated seconds of computer play build up a discard pile.
        frames(40);
        Transform discard = mGame.mDiscardPile.transform;
        Assert.True(discard.childCount > 1);
        GameObject shown = discard.GetChild(discard.childCount - 1).gameObject;
        int handCards = 0;
        // Repeats onCatch(2) until the draw pile holds fewer than 10 cards or the discard pile is
        // down to one.
        while (mGame.mDeck.mCardRoot.transform.childCount >= 10 && discard.childCount > 1) {
            mGame.onCatch(2);
        }
        mGame.mPlayers.ForEach(p => handCards += p.mCards.Count);
        Assert.Equal(1, discard.childCount);
        Assert.Equal(shown, discard.GetChild(0).gameObject);
        Transform pile = mGame.mDeck.mCardRoot.transform;
        // 54 counts every card as the draw pile, all hands and the one remaining discard, so the
        // refill must neither lose nor duplicate any card.
        Assert.Equal(54, pile.childCount + handCards + 1);
        for (int i = 0; i < pile.childCount; i++) {
            Assert.True(pile.GetChild(i).GetComponent<Card>().cardBack.gameObject.activeSelf);
        }
    }
}
