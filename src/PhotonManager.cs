/*
 * Connects the game to Photon matchmaking, waits for the seats to fill, and relays game moves
 * between clients as RPCs. When no online match starts, it falls back to a local game against
 * dummy players. init or one of the private-room entry points connects, and OnJoinedLobby then
 * picks a random, created or joined room. The master client starts the game through onWaitTimeOut
 * and onWaitTimeOver, which seat the players and send one shuffled deck order to all. During play,
 * clients send deal, turn-over and card-draw acks to the master, which counts them in shared
 * fields and calls setTurn to broadcast the next player. Two self-rescheduling Invoke timers,
 * mainTimer and startWaitTimer, bound the waiting phase, and code that starts or abandons a game
 * cancels them by name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PhotonManager : Photon.MonoBehaviour {
#region PUBLIC_MEMBERS :-
    /// <summary>
    /// Seat count for a match. It is used as the random-room filter and capacity, as the player
    /// count that starts the game, and as the size of the seat array that dummy players fill.
    /// </summary>
    public int MIN_PLAYERS = 4;
    /// <summary>
    /// Counted only on the master, one per dealACK call. Once acks plus fake players equal
    /// mNumOfActivePlayers, the first turn is set.
    /// </summary>
    public int mDealAck;
    public int mTurnOverAck;
    public int mNewCardAck;
    /// <summary>
    /// Number of seats in the game, dummies included. It is set when players are seated and drops
    /// by one on each in-game disconnect.
    /// </summary>
    public int mNumOfActivePlayers;
    /// <summary>
    /// Dummy seats that never send acks. The ack checks add this to the real acks so that tables
    /// with dummies can still reach mNumOfActivePlayers.
    /// </summary>
    public int numOfFakePlayers;
    public GameScene mGameComp;
#endregion

#region PRIVATE_MEMBERS :-
    private string mRoomCode;
    /// <summary>
    /// Separates the waiting phase from play: connection callbacks fall back to local play or close
    /// the room before the start, but report a lost connection or drop one seat after it.
    /// </summary>
    public bool mGameStarted = false;
    private bool mIsCeatePrivateRoom = false;
    private bool mIsJoinPrivateRoom = false;
    private bool isTesting = false;

    /// <summary>
    /// Seconds counted by mainTimer, compared against MAIN_TIME_OUT.
    /// </summary>
    private int mMainTimer;
    private System.DateTime mTime;
    private int mCardCreatedAck;
    private bool mIsTimeout = false;
    private int TIME_OUT = 20;
    private int MAIN_TIME_OUT = 50;
    /// <summary>
    /// Seconds counted by startWaitTimer; the room stops waiting once it equals TIME_OUT.
    /// </summary>
    private int mTimer;
    public bool mIsPlayAgainSentToAll;
    /// <summary>
    /// Last action saved by onAckTurnOver so that the delayed invokeTurnOver can pass it to
    /// setTurn.
    /// </summary>
    int lastAct;
#endregion

    //-------------------------------------------------------------------------
    void Start () {
    }

    public void init() {
        // Online play connects and starts the overall countdown. Local play skips Photon and goes
        // straight to onWaitTimeOut, which builds a game of dummy players.
        if (!Constants.PLAY_LOCAL) {
            initPhoton(isTesting);
            mainTimer();
        } else {
            Debug.Log("play loacl");
            onWaitTimeOut();
        }
    }

    //------
    private void mainTimer(){
        // Runs once a second by rescheduling itself with Invoke, so with MAIN_TIME_OUT at 50 the
        // fallback fires about 50 s after the first call unless something cancels "mainTimer"
        // first. Friend games report the lost connection. Random games switch PLAY_LOCAL on and
        // re-enter init, which then starts a dummy-player game.
        if (mMainTimer >= MAIN_TIME_OUT && !mGameStarted) {
            mMainTimer = 0;
            CancelInvoke("mainTimer");
            CancelInvoke("startWaitTimer");
            if (PhotonNetwork.connected) {
                PhotonNetwork.Disconnect();
            }
            if (Constants.PLAY_WITH_FRIENDS) {
                mGameComp.onConnectionLost();
            } else {
                Constants.PLAY_LOCAL = true;
                init();
            }
        } else {
            mMainTimer++;
            Invoke("mainTimer", 1.0f);
        }
    }

    // --- create/join Private room :-
    public void initAndJoinPrivateRoom() {
        mGameComp = gameObject.GetComponent<GameScene>();
        mIsJoinPrivateRoom = true;
        initPhoton(isTesting);
        // Private rooms wait for friends to type a code, so they get 120 s instead of the default
        // 50 before the fallback.
        MAIN_TIME_OUT = 120;
        mainTimer();
    }

    public void initAndCreatePrivateRoom() {
        mGameComp = gameObject.GetComponent<GameScene>();
        mIsCeatePrivateRoom = true;
        initPhoton(isTesting);
        MAIN_TIME_OUT = 120;
        mainTimer();
    }

    private void OnApplicationPause(bool isPaused) {
        Debug.Log("OnApplicationPause: " + isPaused);
        // While a game runs, a pause sets how long Photon keeps the connection alive in the
        // background to the value from Timer.getTimer, and resuming sets it back to 60 s.
        if (mGameStarted) {
            if (isPaused) {
                PhotonNetwork.BackgroundTimeout = Timer.getTimer();
            } else {
                PhotonNetwork.BackgroundTimeout = 60;
            }
        }
    }

    public void setNumOfPlayers(int number) {
        MIN_PLAYERS = number;
    }

    public void disconnect() {
        // The countdown is cancelled first, so an intentional disconnect cannot later trigger the
        // local-play fallback.
        CancelInvoke("mainTimer");
        if (PhotonNetwork.connected) {
            PhotonNetwork.LeaveRoom();
            PhotonNetwork.Disconnect();
        }
    }

    private void forceDisconnect() {
        disconnect();
    }

    //---------------------------------------------------------------- 
    private void initPhoton(bool isTesting) {
        string PHOTON_VERSION = "v2.3";
        // The version string passed to ConnectUsingSettings keeps Photon from matching clients
        // with different versions, so test builds get their own value and don't meet release
        // players.
        if (isTesting) {
            PHOTON_VERSION = "v5.98";
        }
        if (!PhotonNetwork.connected) {   // fresh connection
            PhotonNetwork.ConnectUsingSettings(PHOTON_VERSION);
        }
    }

    //---------------------CONNECTION CALLBACKS :-
    void OnFailedToConnectToPhoton(DisconnectCause cause) {
        // A failed first connection in a random game quietly becomes a local game. Friend games,
        // or a game already running, show the connection-lost path instead.
        if ( !mGameStarted && !Constants.PLAY_WITH_FRIENDS) {
            Constants.PLAY_LOCAL = true;
            init();
        } else {
            mGameComp.onConnectionLost();
        }
    }

    void OnConnectionFail(DisconnectCause cause) {
        Debug.Log("OnConnectionFail: " + cause.ToString());
        // Before the start, only the room wait timer stops; mainTimer keeps counting and can still
        // trigger the fallback.
        if (!mGameStarted) {
            CancelInvoke("startWaitTimer");
        } else {
            mGameComp.onConnectionLost();
        }
    }

    void OnConnectedToPhoton() {
        mGameComp.updateStatus("Connected...");
        PhotonNetwork.MaxResendsBeforeDisconnect = 5;
    }

    void OnPhotonPlayerConnected(PhotonPlayer player) {
        int numOfPlayers = PhotonNetwork.playerList.Length;
        // Only the master starts the game when the room reaches MIN_PLAYERS. The other clients
        // just stop their countdown so that they don't fall back to local play while waiting for
        // the master's onWaitTimeOver RPC.
        if((numOfPlayers == MIN_PLAYERS) && PhotonNetwork.isMasterClient) {
            if (Constants.PLAY_WITH_FRIENDS) {
                mGameComp.hidePrivateRoomShareDlgEx();
            }
            CancelInvoke("startWaitTimer");
            onWaitTimeOut(); // start the game
        } else if(numOfPlayers == MIN_PLAYERS) {
            CancelInvoke("mainTimer"); // dont wait for the timeout
        }
    }

    void OnPhotonPlayerDisconnected(PhotonPlayer pPlayer) {
        Debug.Log("OnPhotonPlayerDisconnected");
        // In play, the seat is handed to GameScene and the active count drops, so the ack
        // thresholds need one fewer ack. Before the start, a random-room master sends onLeaveRoom
        // to each other player and then leaves, which breaks up the partly filled room.
        if (mGameStarted) {
            mNumOfActivePlayers--;
            mGameComp.onPlayerDisconnected(pPlayer.ID);
        } else if(Constants.PLAY_WITH_FRIENDS) {
            mGameComp.onConnectionLost();
        } else if (PhotonNetwork.isMasterClient) {
            // notify other players and disconnect from photon server :-
            PhotonPlayer[] players = PhotonNetwork.playerList;
            int numPlayers = players.Length;
            for (int i = 0; i < numPlayers; i++) {
                PhotonPlayer p = players[i];
                if (!p.IsLocal) {
                    photonView.RPC("onLeaveRoom", p);
                }
            }
            forceDisconnect();
        }
    }

    private void onPlayerDisconnect() {
        if (PhotonNetwork.connected) {
            PhotonNetwork.LeaveRoom();
            PhotonNetwork.Disconnect();
        }
    }

    void OnJoinedLobby() {
        Debug.Log("OnJoinedLobby");
        mGameComp.updateStatus("JoinedLobby...");
        // Once in the lobby, friend mode creates a coded room or joins the code in
        // Constants.PRIVATE_ROOM_CODE, depending on which entry point set the flags. Otherwise it
        // tries a random room that matches the seat count.
        if (Constants.PLAY_WITH_FRIENDS) {
            if (mIsCeatePrivateRoom) {
                createPrivateRoom();
            } else {
                joinPrivateRoom();
            }
        } else {
            connectToRandomRoom();
        }    
    }

    // ********** set the custom properties for this player :)
    void OnJoinedRoom() {
        Debug.Log("OnJoinedRoom");
        mGameComp.updateStatus("JoinedRoom...");

        // Marks this client as a real player in its Photon properties. Dummy players are created
        // with the same key set to false, which is how getFakePlayerCount tells them apart.
        ExitGames.Client.Photon.Hashtable playerProps = PhotonNetwork.player.CustomProperties;
        if (playerProps.ContainsKey("isRealPlayer")) {
            playerProps["isRealPlayer"] = true;
        } else {
            playerProps.Add("isRealPlayer", true);
        }
        PhotonNetwork.player.SetCustomProperties(playerProps);

        if (Constants.PLAY_WITH_FRIENDS) {
            if (mIsCeatePrivateRoom) {
                mGameComp.onPrivateRoomCreated(mRoomCode); // to display the code to other joinee receive it 
            }
        } else {
            // Only the room's master runs the wait timer. A random room therefore starts when it
            // fills or after TIME_OUT seconds, whichever comes first.
            if (PhotonNetwork.isMasterClient) {
                startWaitTimer();
            }
        }
    }

    void OnPhotonJoinRoomFailed() {
        Debug.Log("onPhotonJoinRoomFailed: ");
        // A failed join only raises the alert in private-join mode; other failures are just
        // logged.
        if (Constants.JOIN_PVT_ROOM) {
            mGameComp.onJoinPrivateRoomFalied(); //  to  show the alert popup box...
        }
    }

    void OnPhotonRandomJoinFailed() {
        Debug.Log("OnPhotonRandomJoinFailed: ");
        // No random room matched the "UNO" seat-count filter, so this client creates a new room
        // that later random joiners can match.
        connectToOrCreateRoom();
    }

    void OnLeftRoom() {
        Debug.Log("Left Room");
        CancelInvoke("startWaitTimer");
        // This is where a deliberate leave before the start, such as forceDisconnect after an
        // under-filled wait, turns a random match into a local game. In friend games or after the
        // start, the connection-lost screen is shown instead.
        if (mGameStarted) {
            mGameComp.updateStatus("Left Room");
            mGameComp.onConnectionLost();
        } else if(Constants.PLAY_WITH_FRIENDS) {
            mGameComp.onConnectionLost();
        } else {
            Constants.PLAY_LOCAL = true;
            init();
        }
    }

    void OnLeftLobby() {
        Debug.Log("Left Lobby");
    }

    // -------------------------------------------------------
    private void createPrivateRoom() {
        System.DateTime time = System.DateTime.Now;
        // The code uses the current seconds and hundredths of a second with the seat count
        // appended; for example, 7.45 s past the minute with 4 players gives "0745" + "4" =
        // "07454". Joiners type this code, and the room admits at most NUM_OF_PLAYERS players.
        mRoomCode = time.ToString("ssff");
        mRoomCode = mRoomCode + Constants.NUM_OF_PLAYERS.ToString();
        RoomOptions options = new RoomOptions() { MaxPlayers = (byte)Constants.NUM_OF_PLAYERS };

        PhotonNetwork.CreateRoom(mRoomCode, options, TypedLobby.Default);
    }

    //used by custom code in case of create/join private room using a code :-
    private void joinPrivateRoom() {
        PhotonNetwork.JoinRoom(Constants.PRIVATE_ROOM_CODE);
    }

    public void connectToRandomRoom() {
        Debug.Log("connectToRandomRoom");
        // Matches only rooms whose "UNO" property equals this client's MIN_PLAYERS and whose
        // capacity is that count, so 2-seat and 4-seat players never share a room.
        ExitGames.Client.Photon.Hashtable myCustomRoomProperties = new ExitGames.Client.Photon.Hashtable() {
                    { "UNO", MIN_PLAYERS }
            };
      PhotonNetwork.JoinRandomRoom(myCustomRoomProperties, (byte)MIN_PLAYERS);
    }

    public void connectToOrCreateRoom() {
        Debug.Log("connectToOrCreateRoom");
        // A GUID suffix gives each created room a distinct name.
        string roomName = "CBRoom" + System.Guid.NewGuid();
        RoomOptions options = new RoomOptions() {
            cleanupCacheOnLeave = true
        };
        ExitGames.Client.Photon.Hashtable myCustomRoomProperties = new ExitGames.Client.Photon.Hashtable() {
                { "UNO", MIN_PLAYERS }
            };
        options.customRoomProperties = myCustomRoomProperties;
        // Photon filters random joins only on lobby-listed properties, so "UNO" must be listed
        // here for connectToRandomRoom to find this room.
        options.customRoomPropertiesForLobby = new string[] {"UNO" }; // make this room listed in the lobby
        options.MaxPlayers = (byte)MIN_PLAYERS;
        PhotonNetwork.CreateRoom(roomName, options, TypedLobby.Default);
    }

    public void onContinue() {
        // A play-again request always ends up on the master, which broadcasts the reset once.
        if (PhotonNetwork.isMasterClient) {
            onPlayAgainReqToMaster();
        } else {
            photonView.RPC("onPlayAgainReqToMaster", PhotonTargets.MasterClient);  // send it to master
        }
    }

    public void continueNewGame() {
        int numOfPlayers = PhotonNetwork.playerList.Length;
        // Restarts only when this client is the master and the room still holds exactly
        // MIN_PLAYERS players. Otherwise it does nothing, and the game does not resume.
        if ((numOfPlayers == MIN_PLAYERS) && PhotonNetwork.isMasterClient) {
            if (Constants.PLAY_WITH_FRIENDS) {
                mGameComp.hidePrivateRoomShareDlgEx();
            }
            CancelInvoke("startWaitTimer");
            onWaitTimeOut(); // start the game
        }
    }

    private void startWaitTimer() {
        // Self-rescheduling one-second counter, like mainTimer. It stops by calling onWaitTimeOut
        // once mTimer equals TIME_OUT, or when something cancels "startWaitTimer".
        mTimer++;
        if (mTimer == TIME_OUT) {
            Debug.Log("Time out...");
            mIsTimeout = true;
              onWaitTimeOut();
        } else {
            Debug.Log("......");
            Invoke("startWaitTimer", 1.0f);
        }
    }

    private void disconnectFormPhoton() {
        if (PhotonNetwork.connected) {
            if (PhotonNetwork.inRoom) {
                PhotonNetwork.LeaveRoom();
                PhotonNetwork.LeaveLobby();
            }
            PhotonNetwork.Disconnect();
        }
    }

    public void switchMaster() {
        if (PhotonNetwork.isMasterClient) {
            // Hands the master role to the player after the current master in Photon's player
            // order. It does nothing if this client isn't the master or no next player exists.
            PhotonPlayer NextPlayer = PhotonNetwork.masterClient.GetNextFor(PhotonNetwork.masterClient.ID);  // get the next player in the list
            if (NextPlayer != null) {
                PhotonNetwork.SetMasterClient(NextPlayer);
                Debug.Log("master switch: " + NextPlayer.ID);
            }
        }
    }

    public void reloadDeck() {
        if(PhotonNetwork.connected) {
            // Online, only the master asks for a reload, and every client, the master included,
            // runs the deck-empty coroutine from the RPC. Offline, it runs locally.
            if (PhotonNetwork.isMasterClient) {
                photonView.RPC("onReloadDeck", PhotonTargets.All);
            }
        } else {
            onReloadDeck();
        }
    }

    public void notifyUNOShown(int toPlayerID) {
        if (PhotonNetwork.connected) {
            // Sent to All, sender included, so every client stores the same UNO-shown flag that
            // setTurn later checks to catch a player.
            photonView.RPC("onUNOShownToPlayer", PhotonTargets.All, toPlayerID);
        }
    }

    public void notifyUNOHidden(int toPlayerID) {
        if (PhotonNetwork.connected) {
            photonView.RPC("onUnoHiddenByPlayer", PhotonTargets.All, toPlayerID);
        }
    }

    //
    private void onWaitTimeOut() {
        // Both timers are cancelled and the counters zeroed first, so neither countdown can fire
        // again while the game is being set up or torn down.
        CancelInvoke("mainTimer");
        CancelInvoke("startWaitTimer");
        mMainTimer = 0;
        mCardCreatedAck = 0;
        bool isMaster = false;
        bool isConnected = false;
        int numOfPlayers = 0;
        isConnected = PhotonNetwork.connected;
        if(isConnected) {
            Debug.Log("NW player....");
            isMaster = PhotonNetwork.isMasterClient;
            numOfPlayers = PhotonNetwork.playerList.Length;
        }
        if (isConnected && isMaster) {
            // The room is closed and hidden before any decision, so no one can join during setup
            // or teardown. A full room starts for everyone through onWaitTimeOver. A short room
            // has every other player told to leave, and then this client disconnects too.
            PhotonNetwork.room.IsOpen = false;
            PhotonNetwork.room.IsVisible = false;
            if (numOfPlayers == MIN_PLAYERS) {
                mGameStarted = true;
                photonView.RPC("onWaitTimeOver", PhotonTargets.All);  // all players players are in the game
            } else {
                // notify other players and disconnect from photon server :-
                PhotonPlayer[] activePlayers = PhotonNetwork.playerList;
                int numPlayers = activePlayers.Length;
                for (int i = 0; i < numPlayers; i++) {
                    PhotonPlayer p = activePlayers[i];
                    if (!p.IsLocal) {
                        photonView.RPC("onLeaveRoom", p);
                    }
                }
                forceDisconnect();
            }
        } else {
            // Reached when not connected, or when connected but not the master. Either way, this
            // client builds its own game of dummy players.
            Debug.Log("Local player....");
                createGameWithDummyPlayers();
        }
    }

    private void createGameWithDummyPlayers() {
        // Every seat, index 0 included, gets a dummy PhotonPlayer. The shuffled deck goes straight
        // to GameScene with no RPC, since no other client is involved.
        PhotonPlayer[] players = new PhotonPlayer[MIN_PLAYERS];
            createDummyPlayers(0, players);
        mGameComp.updateJoinedPlayers(players);
        mNumOfActivePlayers = players.Length;
        List<int> shuffled = mGameComp.getShuffledCardIndices();
        mGameComp.updateCardIndices(shuffled);
    }

    public void createDummyPlayers(int startingIndex, PhotonPlayer[] newList) {
        // Fills seats startingIndex up to MIN_PLAYERS - 1. newList must have at least MIN_PLAYERS
        // entries. Dummy IDs are the seat index plus one, so starting at 0 with 4 seats gives IDs
        // 1 to 4 and raises numOfFakePlayers by 4.
        for (int seatIndex = startingIndex; seatIndex < MIN_PLAYERS; seatIndex++) {
            PhotonPlayer photonPlayer = new PhotonPlayer(false, seatIndex + 1, "xyz");
            ExitGames.Client.Photon.Hashtable newProps = new ExitGames.Client.Photon.Hashtable() {
                {"isRealPlayer", false},
            };
            photonPlayer.SetCustomProperties(newProps);
            newList[seatIndex] = photonPlayer;
            numOfFakePlayers++;
            Debug.Log("adding fake player");
        }
    }

    public void announceUNO(int playerId) {
        if (PhotonNetwork.connected) {
            photonView.RPC("onUNOannouncedByPlayer", PhotonTargets.Others, playerId);
        }
    }

    public void onDealComplete() {
        if (PhotonNetwork.connected) {
            // Each client reports a finished deal to the master only. Offline, the ack counts
            // directly and the first turn is set at once.
            photonView.RPC("dealACK", PhotonTargets.MasterClient, PhotonNetwork.player);
        } else {
            dealACK(null);
        }
    } 

    public void askMasterToSetTurn(int lastAction) {
        // Sent to all clients, but only the master acts on it, and only when at least one
        // turn-over or new-card ack has arrived since the last reset.
        photonView.RPC("onAskMasterToSetTurn", PhotonTargets.All, lastAction);
    }

    public void setTurn(int lastAction) {
        // The ack counters restart for each turn decision, so acks from the previous turn can't
        // count toward the next.
        mTurnOverAck = 0;
        mNewCardAck = 0;
        // An index of -1 means no turn has been given yet. Online, the master's own player moves
        // first; offline, the player whose mID is 1 moves first, which is the dummy in seat 0.
        if (mGameComp.mCurPlayerIndex == -1) {// start
            if(PhotonNetwork.connected) {
                photonView.RPC("setNextPlayerTurn", PhotonTargets.All, PhotonNetwork.masterClient.ID); // let master start the game
            } else {
                setNextPlayerTurn(1);
            }
        } else {
            Constants.ACTION_CARDS type = (Constants.ACTION_CARDS)lastAction;
            Debug.Log("CARD " + type + " NumOfActivePlayers: " + mNumOfActivePlayers);
            bool skipNext = false;
            // Plus-two, skip and plus-four skip the next player. With exactly 2 active players,
            // reverse also skips, because reversing would hand the turn straight back to the
            // player who played it.
            if (type == Constants.ACTION_CARDS.PluseTwo || type == Constants.ACTION_CARDS.Skip || type == Constants.ACTION_CARDS.PlusFour) {
                skipNext = true;
            } 
            //Only For 2 players Reverse acts as a skip card :-
            if (type == Constants.ACTION_CARDS.Reverse && mNumOfActivePlayers == 2) {
                skipNext = true;
            }
            //-------------------- get player from seat ID :)
            Player curPlayer = mGameComp.mPlayers.Find(p => p.mSeatID == mGameComp.mCurPlayerIndex);
            // The player who just moved still shows UNO, so they are caught on every client first,
            // and the next turn waits one second in executeNextTurn. Otherwise the next player is
            // chosen and broadcast at once.
            if (curPlayer.mIsUNOdisplayed) {  // the first show event reaches after the drop event
                if (PhotonNetwork.connected) {
                    photonView.RPC("onCatchToPlayer", PhotonTargets.All, curPlayer.mID);
                } else {
                    onCatchToPlayer(curPlayer.mID);                    
                }
                StartCoroutine(executeNextTurn(curPlayer, skipNext));
            } else {
                    Debug.Log("SKIP NEXT: " + skipNext);
                    Player nextPlayer = curPlayer;  // gets the next active player // get current player again 
                    nextPlayer = mGameComp.getNextPlayer(nextPlayer.mID, skipNext);  // incase of dummy fake players
                    if (PhotonNetwork.connected) {
                        photonView.RPC("setNextPlayerTurn", PhotonTargets.All, nextPlayer.mPhotonPlayer.ID);
                    } else {
                        setNextPlayerTurn(nextPlayer.mPhotonPlayer.ID);
                    }
                }
            }
    }
    /// <summary>
    /// Picks the next player after the one-second delay, using the same skip rule, and broadcasts
    /// it like the direct path in setTurn.
    /// </summary>
    private IEnumerator executeNextTurn(Player nextPlayer, bool skipNext) {
        yield return new WaitForSeconds(1f);
        nextPlayer = mGameComp.getNextPlayer(nextPlayer.mID, skipNext);  // incase of dummy fake players
        if (PhotonNetwork.connected) {
            photonView.RPC("setNextPlayerTurn", PhotonTargets.All, nextPlayer.mPhotonPlayer.ID);
        } else {
            setNextPlayerTurn(nextPlayer.mPhotonPlayer.ID);
        }
    }

    public void onTimeOut(int playerSeat) {
        if (PhotonNetwork.connected) {
            // Online, only the master resolves a turn timeout, so one authority decides it.
            // Offline, this client resolves it.
            if (PhotonNetwork.isMasterClient) {
                mGameComp.onPlayTimeOut(playerSeat);
            }
        } else {
            // again used in practice mode
            mGameComp.onPlayTimeOut(playerSeat);
        }
    }

    public void onCardDrop(int playerId, int color, int rank, int action, int score) {
        if (PhotonNetwork.connected) {
            // Sent only to Others, since the dropping client has already shown its own card.
            // Offline, nothing needs relaying.
            photonView.RPC("onCardDroppedByOtherPlayer", PhotonTargets.Others, playerId, color, rank, action, score);
        } // else do nothing, in practice mode
    }    

    public void onNewCardTaken(int playerID) {
        if (PhotonNetwork.connected) {
            // Sent to All, sender included, so the master counts its own draw as well. Offline,
            // the turn advances at once.
            photonView.RPC("onNewCardTakenACK", PhotonTargets.All, playerID);
        } else {
            onNewCardTakenACK(playerID);
        }
    }

    public void onAddNewCard(int playerID) {
        if (PhotonNetwork.connected) {
            photonView.RPC("onAddNewCardToPlayer", PhotonTargets.Others, playerID);
        }
    }

    private void setNextTurn(int playerId) {
    }

    //
    public void onColorChanged(int color) {
        if (PhotonNetwork.connected) {
            photonView.RPC("onColorChangedByPlayer", PhotonTargets.Others, color);
        }
    }

    public void ackCmdExecute(int playerId, int action) {
        Debug.Log("ackCmdExecute: " + playerId + " " + action);
        if (PhotonNetwork.connected) {
            // Turn-over acks go to All, but only the master acts on the count. Offline, the turn
            // advances directly with the given action.
            photonView.RPC("onAckTurnOver", PhotonTargets.All, playerId, action);
        } else {
            onAckTurnOver(playerId, action);
        }
    }

    public void onCatch(int toPlayerID) {
        photonView.RPC("onCatchToPlayer", PhotonTargets.All, toPlayerID);
    }

    public void broadcastProfile(int playerID, int localPicID, string name, string url) {
        if (PhotonNetwork.connected) {
            // when sent, since the photon config is set to cache all profile update requests
            // the other player will get update on joining the room, only once, after that
            // no cache is done, this ensures the players get latest update only. 
            photonView.RPC("onProfileInfoUpdate", PhotonTargets.OthersBuffered, playerID, localPicID, name, url);
        }
    }

    public void broadcastResult(int[] winOrder) {
        if (PhotonNetwork.connected) {
            // The finished order goes only to Others; the sender shows its own result.
            photonView.RPC("onGameResultRecvd", PhotonTargets.Others, winOrder);
        }
    }

    public void broadcastChangeDir(int direction) {
        if (PhotonNetwork.connected) {
            // Only the master may broadcast a direction change. Every client, the master included,
            // applies it in onSetPlayDirection.
            if (PhotonNetwork.isMasterClient) {
                photonView.RPC("onSetPlayDirection", PhotonTargets.All, direction);
            }
        }
    }

    public void sendCardCreatedAckToMaster() {
        photonView.RPC("cardCreatedAck", PhotonTargets.MasterClient);
    }

    public void onBroadcastMyChat(string name, string message) {
        if (PhotonNetwork.inRoom) {
            // Chat is sent whenever in a room, even outside play. The sender's Photon ID goes
            // along with the name and text.
            photonView.RPC("onReceivedChatMessge", PhotonTargets.Others, name, message, PhotonNetwork.player.ID);
        }
    }

    //---------Photon RPC :-------------------------

    //******************************************************************************************************
    [PunRPC]  // chat ....
    public void onReceivedChatMessge(string name, string message, int id) {
        // The name and text are each wrapped in noparse, so markup typed by players shows as plain
        // text inside the yellow bold title styling.
        string msgWithTitle = "<#f1ff6f><b>" + toLiteralRichText(name) + "</b>: " + toLiteralRichText(message) + "</color>";
        mGameComp.mChatComp.onOthersChat(msgWithTitle);
    }

    // shows player-typed text as is, without interpreting it as rich-text tags
    private static string toLiteralRichText(string text) {
        if (string.IsNullOrEmpty(text)) {
            return string.Empty;
        }
        string literal = System.Text.RegularExpressions.Regex.Replace(text, "</noparse>", "</no\u200Bparse>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        return "<noparse>" + literal + "</noparse>";
    }

    [PunRPC]
    public void cardCreatedAck() {
        // Counts card-created acks on each client that receives this RPC. Only the master, after
        // MIN_PLAYERS acks, zeroes the count and tries to continue the game.
        mCardCreatedAck++;
        if (mCardCreatedAck == MIN_PLAYERS && PhotonNetwork.isMasterClient) {
            mCardCreatedAck = 0;
            continueNewGame();
        }
    }

    [PunRPC]  // after the reqeust round trip to master :-
    public void onPlayAgainReqToMaster() {
        // The flag makes only the first play-again request reaching the master broadcast a reset;
        // later requests are ignored while it stays set.
        if (!mIsPlayAgainSentToAll) {
            mIsPlayAgainSentToAll = true;
            photonView.RPC("onPlayAgain", PhotonTargets.All);
        }
    }
    [PunRPC]  // callback from master to reset :-
    public void onPlayAgain() {
        mGameComp.resetForNewGame();
    }

    [PunRPC]   // on master client forced disconnection
    public void onLeaveRoom() {
        forceDisconnect();
    }

    [PunRPC]   // onChnageDir by the hosting player...
    public void onSetPlayDirection(int direction) {
        mGameComp.mPlayDirection = direction;
    }

    [PunRPC] // listen to requests :-
    public void onAskMasterToSetTurn(int lastAction) {
        if(PhotonNetwork.isMasterClient) {
            Debug.Log("im  MASTER");
            Debug.Log("" + mTurnOverAck + numOfFakePlayers + " == " + mNumOfActivePlayers);
            // A turn is forced only when at least one ack has arrived since the last reset, so a
            // repeated request with no new acks can't advance the turn twice.
            if (mTurnOverAck > 0 || mNewCardAck > 0) {
                setTurn(lastAction);
            }
        } else {
            Debug.Log("im not MASTER");
        }
    }

    [PunRPC]
    public void onGameResultRecvd(int[] arr) {
        mGameComp.showResult(arr);
    }
    [PunRPC]
    public void onProfileInfoUpdate(int playerID, int localPicId, string name, string url) {
        mGameComp.updateProfileInfo(playerID, localPicId, name, url);
    }

    [PunRPC]
    private void onReloadDeck() {
        // GameScene.onDeckEmpty is an IEnumerator, so it must run as a coroutine on this behaviour
        // rather than be called directly.
        StartCoroutine(mGameComp.onDeckEmpty());
    }

    [PunRPC]   // CATCH  UNO card
    private void onCatchToPlayer(int playerID) {
        Debug.Log("onCatchToPlayer");
        // Clearing the flag before onCatch means the same player isn't caught again on the next
        // turn.
        Player player = mGameComp.mPlayers.Find(p => p.mID == playerID);
        player.mIsUNOdisplayed = false;
        mGameComp.onCatch(player.mSeatID);
    }

    [PunRPC]  
    private void onUnoHiddenByPlayer(int playerID) {
        Player player = mGameComp.mPlayers.Find(p => p.mID == playerID);
        player.mIsUNOdisplayed = false;
    }

    [PunRPC]
    private void onUNOShownToPlayer(int playerID) {
        Player player = mGameComp.mPlayers.Find(p => p.mID == playerID);
        player.mIsUNOdisplayed = true;
    }

    [PunRPC]
    private void onUNOannouncedByPlayer(int playerID) {
        Player player = mGameComp.mPlayers.Find(p => p.mID == playerID);
        // Announcing UNO clears the shown flag, so setTurn will not catch this player for the same
        // card.
        mGameComp.makeUNOAnnouncement(player.mSeatID);
        player.mIsUNOdisplayed = false;
    }

    [PunRPC] 
    private void onNewCardTakenACK(int playerID) {
        // Each client counts draw acks, but only the master compares them. With >= rather than ==,
        // an extra ack beyond the threshold still advances the turn.
        if (PhotonNetwork.connected) {
            mNewCardAck++;
            if (PhotonNetwork.isMasterClient) {
                Debug.Log("ACK " + mNewCardAck + numOfFakePlayers + " == " + mNumOfActivePlayers);
                if (mNewCardAck + numOfFakePlayers >= mNumOfActivePlayers) {
                    setTurn(0);
                }
            }
        } else {
            setTurn(0);
        }
    }

    [PunRPC]
    private void onWaitTimeOverEx(PhotonPlayer[] players) {
        CancelInvoke("mainTimer");
        // get num of nonempty players
        int numOfPlayers = 0;
        // Counts the non-null entries and then fills seats from that count upward. Real players
        // must therefore sit at the start of the array, and the array must hold MIN_PLAYERS
        // entries. For example, 2 real players in 4 seats leaves seats 2 and 3 for dummies with
        // IDs 3 and 4.
        for (int i = 0; i < players.Length; i++) {
            if (players[i] != null) {
                numOfPlayers++;
            }
        }
        Debug.Log("numOfPlayers " + numOfPlayers);
        // create dummy players in place of empty seats
        for (int seatIndex = numOfPlayers; seatIndex < MIN_PLAYERS; seatIndex++) {
            PhotonPlayer photonPlayer = new PhotonPlayer(false, seatIndex + 1, "xyz");
            ExitGames.Client.Photon.Hashtable newProps = new ExitGames.Client.Photon.Hashtable() {
                {"isRealPlayer", false},
            };
            photonPlayer.SetCustomProperties(newProps);
            players[seatIndex] = photonPlayer;
        }
        mGameComp.updateJoinedPlayers(players);
        mNumOfActivePlayers = players.Length;
        // Only the master shuffles, and it sends the order to All, itself included, so every
        // client deals from the same deck.
        if (PhotonNetwork.isMasterClient) {
            List<int> shuffled = mGameComp.getShuffledCardIndices();
            photonView.RPC("setCardIndices", PhotonTargets.All, shuffled.ToArray());
        }
    }

    [PunRPC]
    private void onWaitTimeOver() {
        // Run on every client at the start. The seat list and active count come from the client's
        // own Photon player list, and seating happens only if at least MIN_PLAYERS are still
        // present.
        mGameStarted = true;
        CancelInvoke("mainTimer");
        int numOfPlayers = PhotonNetwork.playerList.Length;
        if (numOfPlayers >= MIN_PLAYERS) {
            mNumOfActivePlayers = PhotonNetwork.playerList.Length;
            mGameComp.updateJoinedPlayers(PhotonNetwork.playerList);
            if(PhotonNetwork.isMasterClient) {
                List<int> shuffled = mGameComp.getShuffledCardIndices();
                photonView.RPC("setCardIndices", PhotonTargets.All, shuffled.ToArray());
            }
         }
    }

    [PunRPC]
    private void onAckTurnOver(int playerID, int lastAction) {
        if (PhotonNetwork.connected) {
            mTurnOverAck++;
            // Each client counts turn-over acks. The master also schedules a check after 0.5 s,
            // which reads the counter when it fires, not when it was scheduled, so acks arriving
            // in between also count.
            if (PhotonNetwork.isMasterClient) {
                lastAct = lastAction;
                Debug.Log("" + mTurnOverAck + numOfFakePlayers + " == " + mNumOfActivePlayers);
                Invoke("invokeTurnOver", 0.5f);
            }
        } else {
            setTurn(lastAction);
        }
    }

    void invokeTurnOver() {
        // Example: 4 seats, 1 dummy, 3 real acks gives 3 + 1 >= 4, so the turn advances.
        if (mTurnOverAck + numOfFakePlayers >= mNumOfActivePlayers) {
            setTurn(lastAct);
        }
    }

    [PunRPC]
    private void setNextPlayerTurn(int playerID) {
        // Runs on every client, so all clear their ack counters and last card type and agree on
        // the current seat before GameScene.setTurn runs.
        mTurnOverAck = 0;
        mNewCardAck = 0;
        mGameComp.lastCardType = Constants.ACTION_CARDS.None;
        Player player = mGameComp.mPlayers.Find(p => p.mID == playerID);
        mGameComp.mCurPlayerIndex = player.mSeatID;
        mTurnOverAck = 0; // just for the sake of setTurn to work again
        mGameComp.setTurn();
    }

    [PunRPC]
    private void setCardIndices(int[] indices) {
        if (PhotonNetwork.connected) {
            // Once the deck arrives the game is live online, so the background keep-alive time is
            // set to 30 s.
            PhotonNetwork.BackgroundTimeout = 30f;
        }
        List<int> list = new List<int>();
        list.AddRange(indices);
        mGameComp.updateCardIndices(list);
    }

    [PunRPC]
    private void dealACK(PhotonPlayer playerId) {
        mDealAck++;
        if (PhotonNetwork.connected) {
            // Uses == here, unlike the other ack checks, so the first turn is set once, at the ack
            // that reaches the total.
            if (mDealAck + numOfFakePlayers == mNumOfActivePlayers) {
                setTurn(0);
            }
        } else {
            setTurn(0);
        }
    }

    // ********************************************************************************************************
    // **************************************  A C T I O N  ***************************************************
    [PunRPC]
    private void onCardDroppedByOtherPlayer(int playerId, int color, int rank, int action, int score) {
        Player player = mGameComp.mPlayers.Find(p => p.mID == playerId);
        // The dropped color and rank are stored on GameScene before looking up the card. If the
        // card isn't found in that player's hand, no card is turned up or dropped.
        mGameComp.DROPPED_CARD_COLOR = (Constants.CARD_COLORS)color;
        mGameComp.DROPPED_CARD_RANK = rank;
        GameObject card = player.getCard((Constants.CARD_COLORS)color, rank, (Constants.ACTION_CARDS)action, score);
        if (card != null) {
            Card c = card.GetComponent<Card>();
            c.turnUpCard(true);
            mGameComp.dropACard(player.mSeatID, card);
        }
    }

    [PunRPC]
    private void onTurnOverByPlayer(int playerID) {
        Player player = mGameComp.mPlayers.Find(p => p.mID == playerID);
    }

    [PunRPC]
    private void showSkipTurnAnim(PhotonPlayer photonPlayer) {
        int pId = photonPlayer.ID;
        Player player = mGameComp.mPlayers.Find(p => p.mID == pId);
        mGameComp.showSkipAnimation(player.mSeatID);
    }

    [PunRPC]
    private void onAddNewCardToPlayer(int playerID) {
         Player player = mGameComp.mPlayers.Find(pl => pl.mID == playerID);
        mGameComp.onOtherPlayerDeckTap(player.mSeatID);
    }

    [PunRPC]
    private void onColorChangedByPlayer(int color) {
        Debug.Log("onColorChangedByPlayer ******");
        mGameComp.onColorChangedByOther(color);
    }

    [PunRPC]
    private void updateFakPlayerCount(int count, int activePlayers) {
        // Overwrites both counts that the ack thresholds rely on, so a remote call keeps these
        // values the same across clients.
        numOfFakePlayers = count;
        mNumOfActivePlayers = activePlayers;
    }

    private int getFakePlayerCount() {
        PhotonPlayer[] players = PhotonNetwork.playerList;
        int len = players.Length, playerCount = 0;
        for (int i = 0; i < len; i++) {
            // Reads the isRealPlayer flag that each client sets in OnJoinedRoom and counts the
            // players flagged false.
            bool isReal = (bool)players[i].CustomProperties["isRealPlayer"];
            if (!isReal) {
                playerCount++;
            }
        }
        return playerCount;
    }

    public bool isMasterClient() {
        bool isMaster = false;
        // Online, this mirrors Photon's master flag. In local play this client is always the
        // authority. Connected to nothing with local play off, it returns false.
        if (PhotonNetwork.connected) {
            isMaster = PhotonNetwork.isMasterClient;
        } else if(Constants.PLAY_LOCAL) {
            isMaster = true;
        }
        return isMaster;
    }

    public void setName(string name) {        
        PhotonNetwork.player.NickName = name;
    }
}
