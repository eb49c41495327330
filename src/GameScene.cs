/*
 * Drives a card match: once the deck reports its cards it starts the connection through
 * PhotonManager, seats the joined players with the local one at seat 0, and rebuilds the master's
 * shuffle from indices into mCreatedCards so every client deals the same cards, seven each in ID
 * order. Each turn it enables the device player's playable cards or, on the master, schedules a
 * computer move. Drops and draws are reported to PhotonManager and then applied locally through
 * dropACard and takeCards, which share the draw pile, the discard pile and the players' hands. At
 * game over the master scores and broadcasts standings, and resetForNewGame clears everything and
 * recreates the cards, which starts the cycle again through onCardsCreated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

/// <summary>
/// Game controller of "GameScene" and "GameScene_2P": deals, runs the turns that PhotonManager hands
/// out and plays for the computer players. Every client runs the same steps in the same order, so the
/// same cards reach the same players everywhere. Seat 0 is the player at the device.
/// </summary>
public class GameScene : MonoBehaviour {
#region PUBLIC_MEMBERS :-
    public ChatComp mChatComp;
    public Deck mDeck;
    public ResultScreen mResultScreen;
    public List<GameObject> mProfilePics = new List<GameObject>();
    public List<Text> mPlayerNames = new List<Text>();
    public List<GameObject> mHands = new List<GameObject>();
    public List<Timer> mTimers = new List<Timer>();
    public List<GameObject> mUNOSigns = new List<GameObject>();
    public List<GameObject> mSkipSigns = new List<GameObject>();
    public GameObject mDiscardPile;
    public Image mColorIndicator;
    public GameObject mColorDlg;
    public GameObject mUNOBtn;
    public Text mStatusText;
    public GameObject mShareDlg;
    public Text mRoomCodeText;
    public GameObject mAlertDlg;
    public Text mAlertText;

    public List<Player> mPlayers = new List<Player>();
    /// <summary>
    /// Seat index of the player to move; -1 before the first turn and after a reset.
    /// </summary>
    public int mCurPlayerIndex = -1;
    /// <summary>
    /// +1 or -1; only the master flips it and broadcasts the change.
    /// </summary>
    public int mPlayDirection = 1;
    /// <summary>
    /// Action of the last dropped card; onColorSelected acknowledges it once the colour is chosen.
    /// </summary>
    public Constants.ACTION_CARDS lastCardType = Constants.ACTION_CARDS.None;
    /// <summary>
    /// The colour to match; after a wild card it is the chosen colour, not the card's own.
    /// </summary>
    public Constants.CARD_COLORS DROPPED_CARD_COLOR;
    public int DROPPED_CARD_RANK;
#endregion

#region PRIVATE_MEMBERS :-
    private PhotonManager mPhotonMgr;
    private SoundManager mSoundMgr;
    private FBManager mFacebookMgr;
    /// <summary>
    /// Given the player list in updateJoinedPlayers and asked which cards may be dropped.
    /// </summary>
    private UNO mUNO = new UNO();
    /// <summary>
    /// Every card the deck created, in creation order; indices into this list are what the shuffle
    /// is shared as.
    /// </summary>
    private List<GameObject> mCreatedCards = new List<GameObject>();
    /// <summary>
    /// The draw pile; its top is the last element.
    /// </summary>
    private List<GameObject> mDrawCards = new List<GameObject>();
    /// <summary>
    /// The discard pile; its top is the last element.
    /// </summary>
    private List<GameObject> mDroppedCards = new List<GameObject>();
    /// <summary>
    /// Set by the first card creation; later ones, after a reset, acknowledge or reconnect instead
    /// of starting a new connection.
    /// </summary>
    private bool mIsMatchStarted = false;
    /// <summary>
    /// True only during playCard's call to dropACard, so a drop arriving from another client never
    /// picks a colour here.
    /// </summary>
    private bool mIsOwnDrop = false;
    private bool mIsDeviceDrop = false;
    /// <summary>
    /// The draw pile is reloaded once it holds fewer than this many cards.
    /// </summary>
    private int RELOAD_LIMIT = 10;
#endregion

    //-------------------------------------------------------------------------
    void OnEnable() {
        // Static events are subscribed only while enabled and removed in OnDisable, so a disabled
        // or destroyed scene stops receiving them.
        Deck.onCardsCreated += onCardsCreated;
        Card.onCardTap += onCardTap;
        Timer.onTimeOut += onTimeOut;
    }

    void OnDisable() {
        Deck.onCardsCreated -= onCardsCreated;
        Card.onCardTap -= onCardTap;
        Timer.onTimeOut -= onTimeOut;
    }

    // Awake, so that the references are set before the deck's Start creates the cards.
    void Awake() {
        mPhotonMgr = GetComponent<PhotonManager>();
        mPhotonMgr.mGameComp = this;
        // Player count and name are passed on before any connection starts.
        mPhotonMgr.setNumOfPlayers(Constants.NUM_OF_PLAYERS);
        mPhotonMgr.setName(PreferenceManager.playerName);
        GameObject smgr = GameObject.Find("SoundMgr");
        if (smgr != null) {
            mSoundMgr = smgr.GetComponent<SoundManager>();
        }
        GameObject fbmgr = GameObject.Find("FBManager");
        if (fbmgr != null) {
            mFacebookMgr = fbmgr.GetComponent<FBManager>();
        }
        // The chat uses the same name, network manager and sound manager as the game.
        mChatComp.mName = PreferenceManager.playerName;
        mChatComp.mPhotonMgr = mPhotonMgr;
        mChatComp.mSoundMgr = mSoundMgr;
    }

    void onCardsCreated(List<GameObject> cards) {
        // The list is replaced on every creation, so indices always refer to the current cards.
        mCreatedCards.Clear();
        mCreatedCards.AddRange(cards);
        if (!mIsMatchStarted) {
            mIsMatchStarted = true;
            if (Constants.CREATE_PVT_ROOM) {
                mPhotonMgr.initAndCreatePrivateRoom();
            } else if (Constants.JOIN_PVT_ROOM) {
                mPhotonMgr.initAndJoinPrivateRoom();
            } else {
                mPhotonMgr.init();
            }
        } else if (PhotonNetwork.connected) {
            mPhotonMgr.sendCardCreatedAckToMaster();
        } else {
            mPhotonMgr.init();
        }
    }

    //---------------------------------------------------------------- players :-
    public void updateJoinedPlayers(PhotonPlayer[] players) {
        List<PhotonPlayer> sorted = new List<PhotonPlayer>(players);
        // Sorting by ID gives every client the same order before the rotation.
        sorted.Sort((a, b) => a.ID.CompareTo(b.ID));
        // in the local game no photon player is local: ID 1 is the player at the device
        int localIndex = sorted.FindIndex(p => p.IsLocal);
        if (localIndex < 0) {
            localIndex = 0;
        }
        mPlayers.Clear();
        for (int seat = 0; seat < sorted.Count; seat++) {
            // Rotated so the local player is seat 0: IDs 1, 2, 3, 4 with local ID 3 give seats 0
            // to 3 the IDs 3, 4, 1, 2.
            PhotonPlayer photonPlayer = sorted[(localIndex + seat) % sorted.Count];
            Player player = new Player();
            player.mID = photonPlayer.ID;
            player.mSeatID = seat;
            player.mPhotonPlayer = photonPlayer;
            // Seat 0 counts as real; others only if isRealNWPlayer says so.
            player.mIsRealPlayer = seat == 0 || player.isRealNWPlayer();
            if (seat == 0) {
                player.mName = PreferenceManager.playerName;
            } else if (player.mIsRealPlayer) {
                player.mName = photonPlayer.NickName;
            } else {
                // Computer players take the name stored for their seat.
                player.mName = Constants.mNames[seat];
            }
            mPlayerNames[seat].text = player.mName;
            mPlayers.Add(player);
            loadProfilePic(player);
        }
        // Seats beyond the player count are hidden, e.g. seat 3 in a four-seat layout with three
        // players.
        for (int seat = sorted.Count; seat < mHands.Count; seat++) {
            mProfilePics[seat].SetActive(false);
            mPlayerNames[seat].gameObject.SetActive(false);
            mHands[seat].SetActive(false);
        }
        mUNO.setPlayers(mPlayers);
    }

    private void loadProfilePic(Player player) {
        GameObject pic = mProfilePics[player.mSeatID];
        if (player.mSeatID == 0) {
            string url = null;
            // A profile picture URL is used only when logged in and the player has not changed the
            // picture; otherwise url stays null.
            if (FB.IsLoggedIn && !PreferenceManager.isProfilePicChanged) {
                url = "https://graph.facebook.com/" + AccessToken.CurrentAccessToken.UserId + "/picture?width=275&height=275";
                player.mIsFbProfile = true;
            }
            if (mFacebookMgr != null) {
                StartCoroutine(mFacebookMgr.loadUserProfilePic(pic, player.mProfileTexture, url, player));
            }
            // The profile is broadcast so other clients can apply it in updateProfileInfo.
            mPhotonMgr.broadcastProfile(player.mID, PreferenceManager.profileID, player.mName, url);
        } else {
            // Other seats get avatar seat + 1 until their own profile arrives.
            setAvatar(player, player.mSeatID + 1);
        }
    }

    private void setAvatar(Player player, int picId) {
        GameObject pic = mProfilePics[player.mSeatID];
        player.mProfileTexture = Resources.Load<Texture>("avatars/" + picId);
        player.mIsFbProfile = false;
        pic.transform.Find("Image").GetComponent<RawImage>().texture = player.mProfileTexture;
        pic.transform.Find("Image").gameObject.SetActive(true);
        pic.transform.Find("fb").gameObject.SetActive(false);
    }

    public void updateProfileInfo(int id, int picId, string name, string url) {
        Player player = mPlayers.Find(p => p.mID == id);
        if (player == null) {
            return;
        }
        player.mName = name;
        mPlayerNames[player.mSeatID].text = name;
        // Without a URL or a picture loader, the avatar number decides the picture.
        if (string.IsNullOrEmpty(url) || mFacebookMgr == null) {
            setAvatar(player, picId);
        } else {
            player.mIsFbProfile = true;
            StartCoroutine(mFacebookMgr.loadUserProfilePic(mProfilePics[player.mSeatID], player.mProfileTexture, url, player));
        }
    }

    public void onPlayerDisconnected(int id) {
        Player player = mPlayers.Find(p => p.mID == id);
        if (player != null) {
            player.mIsActive = false;
        }
        // Fewer than two active players ends the match as a lost connection.
        if (mPlayers.FindAll(p => p.mIsActive).Count < 2) {
            onConnectionLost();
        }
    }

    public Player getNextPlayer(int id, bool skipNext) {
        Player next = mPlayers.Find(p => p.mID == id);
        int seat = next.mSeatID;
        int count = mPlayers.Count;
        // A skip moves two active players on instead of one.
        int steps = skipNext ? 2 : 1;
        // inactive players are passed; the bound ends the search when none is active
        for (int i = 0; i < count * 2 && steps > 0; i++) {
            // Adding count keeps the seat non-negative when going backwards: seat 0 of 4 with
            // direction -1 gives 3. Seat 1, direction 1, skip, all active: seats 2 then 3,
            // returning seat 3.
            seat = (seat + mPlayDirection + count) % count;
            next = mPlayers.Find(p => p.mSeatID == seat);
            if (next.mIsActive) {
                steps--;
            }
        }
        // If no one else is active, the last seat visited is returned.
        return next;
    }

    //---------------------------------------------------------------- deal :-
    public List<int> getShuffledCardIndices() {
        // Shuffles locally and reports each card as its index in mCreatedCards, which names the
        // same card on a client that created its cards in the same order.
        mDeck.shuffleCards();
        List<int> indices = new List<int>();
        for (int i = 0; i < mDeck.mCards.Count; i++) {
            indices.Add(mCreatedCards.IndexOf(mDeck.mCards[i]));
        }
        return indices;
    }

    public void updateCardIndices(List<int> indices) {
        mDrawCards.Clear();
        for (int i = 0; i < indices.Count; i++) {
            GameObject card = mCreatedCards[indices[i]];
            // Sibling order mirrors the draw pile order.
            card.transform.SetSiblingIndex(i);
            mDrawCards.Add(card);
        }
        List<Player> byId = new List<Player>(mPlayers);
        // Dealt in ID order, not seat order, because seats are rotated differently on each client;
        // seven rounds with four players take 28 cards off the top.
        byId.Sort((a, b) => a.mID.CompareTo(b.mID));
        for (int round = 0; round < 7; round++) {
            for (int i = 0; i < byId.Count; i++) {
                takeCards(byId[i], 1);
            }
        }
        // The first discard is the topmost card that is not black, so a wild card never starts the
        // pile.
        GameObject first = mDrawCards.FindLast(c => c.GetComponent<Card>().COLOR != Constants.CARD_COLORS.COLOR_BLACK);
        mDrawCards.Remove(first);
        putOnDiscardPile(first);
        mPhotonMgr.onDealComplete();
    }

    // takes count cards from the top of the draw pile into the player's hand
    private void takeCards(Player player, int count) {
        for (int i = 0; i < count && mDrawCards.Count > 0; i++) {
            // Cards come off the top, the last element, and stop early if the pile runs out.
            GameObject card = mDrawCards[mDrawCards.Count - 1];
            mDrawCards.RemoveAt(mDrawCards.Count - 1);
            Card c = card.GetComponent<Card>();
            c.disable();
            // Face up only in the device player's hand.
            c.turnUpCard(player.mSeatID == 0);
            card.transform.SetParent(mHands[player.mSeatID].transform);
            player.mCards.Add(card);
        }
        if (player.mSeatID == 0) {
            // The device player's hand is sorted by colour and reordered on screen to match.
            player.mCards.Sort(new CardColorSort());
            for (int i = 0; i < player.mCards.Count; i++) {
                player.mCards[i].transform.SetSiblingIndex(i);
            }
        }
        // Only the master asks for a reload, and only while more than one card is discarded, since
        // the top discard must stay.
        if (mDrawCards.Count < RELOAD_LIMIT && mDroppedCards.Count > 1 && mPhotonMgr.isMasterClient()) {
            mPhotonMgr.reloadDeck();
        }
    }

    private void putOnDiscardPile(GameObject card) {
        Card c = card.GetComponent<Card>();
        // A discarded card is face up, untappable and without overlay.
        c.turnUpCard(true);
        c.mIsTappable = false;
        c.cardState.SetActive(false);
        card.transform.SetParent(mDiscardPile.transform);
        mDroppedCards.Add(card);
        // The new top card sets the colour and rank to match; a wild card's colour is replaced
        // when a colour is chosen.
        DROPPED_CARD_COLOR = c.COLOR;
        DROPPED_CARD_RANK = c.RANK;
        setColor(c.COLOR);
    }

    // the discard pile but its top card goes back under the draw pile, face down, in its own order
    public IEnumerator onDeckEmpty() {
        // All but the top card: with 5 discards, 4 move back and 1 stays.
        List<GameObject> cards = mDroppedCards.GetRange(0, mDroppedCards.Count - 1);
        mDroppedCards.RemoveRange(0, cards.Count);
        for (int i = 0; i < cards.Count; i++) {
            cards[i].GetComponent<Card>().turnUpCard(false);
            cards[i].transform.SetParent(mDeck.mCardRoot.transform);
            cards[i].transform.SetSiblingIndex(i);
        }
        // Inserted at the front, which is the bottom since the top is the last element.
        mDrawCards.InsertRange(0, cards);
        yield return null;
    }

    //---------------------------------------------------------------- turns :-
    public void setTurn() {
        // Only the current seat's timer runs.
        for (int i = 0; i < mTimers.Count; i++) {
            if (i == mCurPlayerIndex) {
                mTimers[i].startTimer();
            } else {
                mTimers[i].stopTimer();
            }
        }
        // Everything is disabled first; only the device player's turn enables cards again.
        disableMyCards();
        Player player = mPlayers.Find(p => p.mSeatID == mCurPlayerIndex);
        if (mCurPlayerIndex == 0) {
            List<GameObject> droppable = mUNO.getDroppableCardList(player.mCards, DROPPED_CARD_RANK, DROPPED_CARD_COLOR);
            List<GameObject> nonDroppable = mUNO.getNonDroppableCardList(player.mCards, DROPPED_CARD_RANK, DROPPED_CARD_COLOR);
            droppable.ForEach(c => c.GetComponent<Card>().enable());
            nonDroppable.ForEach(c => c.GetComponent<Card>().disable());
            if (mDrawCards.Count > 0) {
                // The top of the draw pile is enabled so tapping it draws.
                mDrawCards[mDrawCards.Count - 1].GetComponent<Card>().enable();
            }
            // With two cards left the UNO button appears before the second-last card is dropped.
            if (player.mCards.Count == 2) {
                mUNOBtn.SetActive(true);
                player.mIsUNOdisplayed = true;
                mPhotonMgr.notifyUNOShown(player.mID);
            }
        } else if (!player.isRealNWPlayer() && mPhotonMgr.isMasterClient()) {  // read now: a joiner's property may come after the deal
            Invoke("playComputerTurn", 1.0f);
        }
    }

    private void disableMyCards() {
        // mPlayers[0] is seat 0, since the list is built in seat order.
        mPlayers[0].mCards.ForEach(c => c.GetComponent<Card>().disable());
        if (mDrawCards.Count > 0) {
            mDrawCards[mDrawCards.Count - 1].GetComponent<Card>().disable();
        }
    }

    private void playComputerTurn() {
        Player player = mPlayers.Find(p => p.mSeatID == mCurPlayerIndex);
        GameObject card = mUNO.getDropCard(player.mCards, DROPPED_CARD_RANK, DROPPED_CARD_COLOR);
        // A computer player with nothing to drop draws instead.
        if (card == null) {
            drawCard(player);
            return;
        }
        // Announced while two cards remain, before the drop leaves one.
        if (player.mCards.Count == 2) {
            makeUNOAnnouncement(player.mSeatID);
            mPhotonMgr.announceUNO(player.mID);
        }
        playCard(player, card, false);
    }

    void onTimeOut(int seat) {
        // Timer expiries are passed to PhotonManager rather than handled here; onPlayTimeOut
        // carries out the result.
        mPhotonMgr.onTimeOut(seat);
    }

    public void onPlayTimeOut(int seat) {
        Player player = mPlayers.Find(p => p.mSeatID == seat);
        // A timeout for a seat not on turn, or an unknown seat, is ignored.
        if (seat != mCurPlayerIndex || player == null) {
            return;
        }
        GameObject card = mUNO.getDropCardEx(player.mCards, DROPPED_CARD_RANK, DROPPED_CARD_COLOR);
        if (card != null) {
            playCard(player, card, false);
        } else {
            drawCard(player);
        }
    }

    void onCardTap(GameObject card) {
        // Taps count only on the device player's turn.
        if (mCurPlayerIndex != 0) {
            return;
        }
        if (mSoundMgr != null) {
            mSoundMgr.playSfx(0);
        }
        Player me = mPlayers[0];
        // Tapping the top draw card draws; tapping one of the player's own cards plays it; any
        // other tap is ignored.
        if (mDrawCards.Count > 0 && card == mDrawCards[mDrawCards.Count - 1]) {
            drawCard(me);
        } else if (me.mCards.Contains(card)) {
            playCard(me, card, true);
        }
    }

    //---------------------------------------------------------------- drop :-
    private void playCard(Player player, GameObject card, bool atDevice) {
        Card c = card.GetComponent<Card>();
        // The drop is announced with colour, rank, action and score before it is applied locally.
        mPhotonMgr.onCardDrop(player.mID, (int)c.COLOR, c.RANK, (int)c.ACTION, c.SCORE);
        mIsOwnDrop = true;
        mIsDeviceDrop = atDevice;
        dropACard(player.mSeatID, card);
        mIsOwnDrop = false;
    }

    public void dropACard(int seat, GameObject card) {
        Player player = mPlayers.Find(p => p.mSeatID == seat);
        Card c = card.GetComponent<Card>();
        // Also cancels a pending computer move.
        stopTimers();
        if (seat == 0) {
            disableMyCards();
        }
        player.mCards.Remove(card);
        putOnDiscardPile(card);
        lastCardType = c.ACTION;
        // An emptied hand ends the game before the card's action takes effect.
        if (player.mCards.Count == 0) {
            onGameOver();
            return;
        }
        if (c.ACTION == Constants.ACTION_CARDS.PluseTwo) {
            // The next player in the current direction takes the cards at once.
            takeCards(getNextPlayer(player.mID, false), 2);
        } else if (c.ACTION == Constants.ACTION_CARDS.PlusFour) {
            takeCards(getNextPlayer(player.mID, false), 4);
        } else if (c.ACTION == Constants.ACTION_CARDS.Reverse) {
            // Only the master flips the direction; other clients receive it through the broadcast.
            if (mPhotonMgr.isMasterClient()) {
                mPlayDirection = -mPlayDirection;
                mPhotonMgr.broadcastChangeDir(mPlayDirection);
            }
        } else if (c.ACTION == Constants.ACTION_CARDS.Skip) {
            showSkipAnimation(getNextPlayer(player.mID, false).mSeatID);
        }
        // A wild card dropped on this client needs a colour: the device player picks one in the
        // dialog and the method returns before acknowledging, while a computer player gets its
        // most-held colour.
        if (c.COLOR == Constants.CARD_COLORS.COLOR_BLACK && mIsOwnDrop) {
            if (mIsDeviceDrop) {
                mColorDlg.SetActive(true);  // acknowledged in onColorSelected
                return;
            }
            int color = getMostHeldColor(player);
            setColor((Constants.CARD_COLORS)color);
            mPhotonMgr.onColorChanged(color);
        }
        // Acknowledges the executed action with the dropping player's ID.
        mPhotonMgr.ackCmdExecute(player.mID, (int)c.ACTION);
    }

    private int getMostHeldColor(Player player) {
        // Counts per colour index 0 to 3; black cards are not counted.
        int[] counts = new int[4];
        player.mCards.ForEach(card => {
            Card c = card.GetComponent<Card>();
            if (c.COLOR != Constants.CARD_COLORS.COLOR_BLACK) {
                counts[(int)c.COLOR]++;
            }
        });
        int most = 0;
        for (int i = 1; i < counts.Length; i++) {
            // Ties go to the lower index: counts 2, 3, 3, 0 give 1, and a hand with no coloured
            // card gives 0.
            if (counts[i] > counts[most]) {
                most = i;
            }
        }
        return most;
    }

    public void onColorSelected(int color) {
        mColorDlg.SetActive(false);
        setColor((Constants.CARD_COLORS)color);
        mPhotonMgr.onColorChanged(color);
        // Completes the acknowledgement that dropACard held back for the device player's wild
        // card.
        mPhotonMgr.ackCmdExecute(mPlayers[0].mID, (int)lastCardType);
    }

    public void onColorChangedByOther(int color) {
        setColor((Constants.CARD_COLORS)color);
    }

    private void setColor(Constants.CARD_COLORS color) {
        DROPPED_CARD_COLOR = color;
        Color32[] colors = new Color32[4] { Constants.COLOR_RED, Constants.COLOR_GREEN, Constants.COLOR_BLUE, Constants.COLOR_YELLOW };
        // Values past the four colours, such as black, show COLOR_NONE.
        mColorIndicator.color = (int)color < colors.Length ? colors[(int)color] : Constants.COLOR_NONE;
    }

    //---------------------------------------------------------------- draw :-
    private void drawCard(Player player) {
        stopTimers();
        // Drawing withdraws an UNO that was on show, here and on the other clients.
        if (player.mIsUNOdisplayed) {
            hideUNO(player);
            mPhotonMgr.notifyUNOHidden(player.mID);
        }
        // The draw is announced before the card is taken and confirmed after.
        mPhotonMgr.onAddNewCard(player.mID);
        takeCards(player, 1);
        mPhotonMgr.onNewCardTaken(player.mID);
    }

    public void onOtherPlayerDeckTap(int seat) {
        Player player = mPlayers.Find(p => p.mSeatID == seat);
        stopTimers();
        // Another client's draw, applied here without announcing it again.
        takeCards(player, 1);
        mPhotonMgr.onNewCardTaken(player.mID);
    }

    //---------------------------------------------------------------- UNO :-
    public void onUNOTap() {
        Player me = mPlayers[0];
        hideUNO(me);
        makeUNOAnnouncement(0);
        mPhotonMgr.announceUNO(me.mID);
        mPhotonMgr.notifyUNOHidden(me.mID);
    }

    private void hideUNO(Player player) {
        player.mIsUNOdisplayed = false;
        // Only seat 0 has an UNO button.
        if (player.mSeatID == 0) {
            mUNOBtn.SetActive(false);
        }
    }

    public void makeUNOAnnouncement(int seat) {
        StartCoroutine(showForAMoment(mUNOSigns[seat]));
    }

    public void onCatch(int seat) {
        Player player = mPlayers.Find(p => p.mSeatID == seat);
        hideUNO(player);
        // A caught player loses the UNO call and takes two penalty cards.
        takeCards(player, 2);
    }

    public void showSkipAnimation(int seat) {
        StartCoroutine(showForAMoment(mSkipSigns[seat]));
    }

    private IEnumerator showForAMoment(GameObject sign) {
        sign.SetActive(true);
        // Each sign shows for 1.5 seconds.
        yield return new WaitForSeconds(1.5f);
        sign.SetActive(false);
    }

    private void stopTimers() {
        // Cancels the scheduled computer move along with all timers.
        CancelInvoke("playComputerTurn");
        mTimers.ForEach(t => t.stopTimer());
    }

    //---------------------------------------------------------------- result :-
    private void onGameOver() {
        mUNOBtn.SetActive(false);
        // Only the master computes standings; showResult is public and takes the same ID list.
        if (mPhotonMgr.isMasterClient()) {
            List<Player> standings = new List<Player>(mPlayers);
            standings.Sort(new PlayerSort());
            for (int i = 1; i < standings.Count; i++) {
                // The first in standings receives the sum of every other player's
                // calculateCardScore.
                standings[0].mTotalScore += standings[i].calculateCardScore();
            }
            int[] ids = standings.ConvertAll(p => p.mID).ToArray();
            mPhotonMgr.broadcastResult(ids);
            showResult(ids);
        }
    }

    public void showResult(int[] playerIds) {
        stopTimers();
        mPhotonMgr.mIsPlayAgainSentToAll = false;
        List<Player> standings = new List<Player>();
        for (int i = 0; i < playerIds.Length; i++) {
            // IDs are mapped back to this client's Player objects.
            standings.Add(mPlayers.Find(p => p.mID == playerIds[i]));
        }
        mResultScreen.showResult(standings);
    }

    public void onContinue() {
        // Online, continuing goes through PhotonManager; offline the game resets directly.
        if (PhotonNetwork.connected) {
            mPhotonMgr.onContinue();
        } else {
            resetForNewGame();
        }
    }

    public void resetForNewGame() {
        mResultScreen.hideResult();
        stopTimers();
        // Every card object is destroyed and all piles cleared; onCardsCreated refills
        // mCreatedCards when the new cards arrive.
        mPlayers.ForEach(p => p.destroyCards());
        mDrawCards.ForEach(c => Destroy(c));
        mDroppedCards.ForEach(c => Destroy(c));
        mDrawCards.Clear();
        mDroppedCards.Clear();
        mDeck.mCards.Clear();
        mUNOBtn.SetActive(false);
        mColorDlg.SetActive(false);
        mCurPlayerIndex = -1;
        mPlayDirection = 1;
        lastCardType = Constants.ACTION_CARDS.None;
        // Acknowledgement counters start again from zero.
        mPhotonMgr.mDealAck = 0;
        mPhotonMgr.mTurnOverAck = 0;
        mPhotonMgr.mNewCardAck = 0;
        // Recreating the cards restarts the cycle through onCardsCreated, which now acknowledges
        // or reconnects.
        StartCoroutine(mDeck.createCards());
    }

    //---------------------------------------------------------------- connection :-
    public void updateStatus(string status) {
        mStatusText.text = status;
    }

    public void onConnectionLost() {
        stopTimers();
        showAlert("Connection lost");
    }

    public void onJoinPrivateRoomFalied() {
        showAlert("Room not found");
    }

    private void showAlert(string message) {
        mAlertText.text = message;
        mAlertDlg.SetActive(true);
    }

    public void onAlertOk() {
        // Disconnects before returning to the title scene.
        mPhotonMgr.disconnect();
        Application.LoadLevel("TitleScene");
    }

    public void onPrivateRoomCreated(string code) {
        mRoomCodeText.text = code;
        mShareDlg.SetActive(true);
    }

    public void hidePrivateRoomShareDlgEx() {
        mShareDlg.SetActive(false);
    }
}
