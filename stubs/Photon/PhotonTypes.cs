// Stand-in for the Photon PUN client's types (PhotonView, PhotonPlayer, Room, options, enums, Hashtable); see PhotonNetwork.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon {
/// <summary>
/// Mimics the PUN classic client types the game uses. Changes to a Room or to the local
/// PhotonPlayer are pushed out through PhotonNetwork's send calls. photonView looks the component
/// up with GetComponent on every read rather than caching it.
/// </summary>
public class Hashtable : Dictionary<object, object> {
    public new object this[object key] {
        get { object value; return key != null && TryGetValue(key, out value) ? value : null; }
        set { base[key] = value; }
    }
}
}

namespace Photon {
public class MonoBehaviour : UnityEngine.MonoBehaviour {
    public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
}
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public enum DisconnectCause { ExceptionOnConnect, Exception, DisconnectByServerLogic, DisconnectByServerTimeout, DisconnectByClientTimeout, InternalReceiveException }

public class TypedLobby {
    public static readonly TypedLobby Default = new TypedLobby();
    public string Name = "";
}

public class RoomOptions {
    public byte MaxPlayers;
    public bool IsOpen = true;
    public bool IsVisible = true;
    public bool cleanupCacheOnLeave = true;
    public ExitGames.Client.Photon.Hashtable customRoomProperties;
    public string[] customRoomPropertiesForLobby;
}

public class Room {
    public string Name { get; internal set; }
    public byte MaxPlayers { get; internal set; }
    public ExitGames.Client.Photon.Hashtable CustomProperties { get; internal set; }
    internal bool mOpen = true, mVisible = true;
    public bool IsOpen { get { return mOpen; } set { mOpen = value; PhotonNetwork.sendRoomState(this); } }
    public bool IsVisible { get { return mVisible; } set { mVisible = value; PhotonNetwork.sendRoomState(this); } }
    public int PlayerCount { get { return PhotonNetwork.playerList.Length; } }
}

public class PhotonPlayer {
    public int ID { get; internal set; }
    public bool IsLocal { get; private set; }
    public ExitGames.Client.Photon.Hashtable CustomProperties { get; internal set; } = new ExitGames.Client.Photon.Hashtable();
    string mNickName;

    public PhotonPlayer(bool isLocal, int actorID, string name) {
        IsLocal = isLocal;
        ID = actorID;
        mNickName = name;
    }

    public string NickName {
        get { return mNickName; }
        set {
            if (mNickName == value) return;
            mNickName = value;
            if (IsLocal) PhotonNetwork.sendPlayer(value, null);
        }
    }

    // merges: a null value removes its key; the local player's change goes to the room
    public void SetCustomProperties(ExitGames.Client.Photon.Hashtable propertiesToSet) {
        if (propertiesToSet == null) return;
        foreach (KeyValuePair<object, object> kv in propertiesToSet.ToList()) {
            if (kv.Value == null) CustomProperties.Remove(kv.Key);
            else CustomProperties[kv.Key] = kv.Value;
        }
        if (IsLocal) PhotonNetwork.sendPlayer(null, propertiesToSet);
    }

    // the player with the next higher actor number in the room, wrapping to the lowest; null when alone
    public PhotonPlayer GetNextFor(int currentPlayerId) {
        PhotonPlayer[] players = PhotonNetwork.playerList;
        if (players.Length < 2) return null;
        return players.FirstOrDefault(p => p.ID > currentPlayerId) ?? players[0];
    }

    public PhotonPlayer GetNext() { return GetNextFor(ID); }

    public override string ToString() { return "#" + ID + " '" + NickName + "'"; }
}

public class PhotonView : UnityEngine.MonoBehaviour {
    public int viewID { get; set; }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters) {
        PhotonNetwork.rpc(this, methodName, target, null, parameters);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters) {
        PhotonNetwork.rpc(this, methodName, PhotonTargets.Others, targetPlayer, parameters);
    }
}
