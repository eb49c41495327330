// Stand-in for the Photon PUN client (PhotonNetwork): line-delimited JSON over TCP to stubs/PhotonServer at PHOTON_SERVER=host:port.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public static class PhotonNetwork {
    class Connection {
        public TcpClient tcp;
        public StreamWriter writer;
    }

    /// <summary>
    /// Nothing in this stub reads these two; in PUN, BackgroundTimeout sets how long the connection
    /// is kept after the app is paused, and MaxResendsBeforeDisconnect caps resends of an
    /// unacknowledged reliable message.
    /// </summary>
    public static float BackgroundTimeout = 60f;
    public static int MaxResendsBeforeDisconnect = 5;
    public static bool connected { get { return mConn != null; } }
    public static bool insideLobby { get; private set; }
    public static Room room { get; private set; }
    public static bool inRoom { get { return room != null; } }
    public static PhotonPlayer player { get; } = new PhotonPlayer(true, -1, "");
    public static PhotonPlayer[] playerList {
        get { return inRoom ? mPlayers.Values.OrderBy(p => p.ID).ToArray() : new[] { player }; }
    }
    public static PhotonPlayer masterClient { get { return inRoom ? find(mMasterId) : null; } }
    public static bool isMasterClient { get { return inRoom && mMasterId == player.ID; } }

    static Connection mConn;
    static int mMasterId;
    static readonly Dictionary<int, PhotonPlayer> mPlayers = new Dictionary<int, PhotonPlayer>();
    static readonly List<Action> mQueue = new List<Action>();

    static PhotonNetwork() {
        Engine.onFrame += dispatch;
        Engine.onReset += () => {
            if (mConn != null) close();
            lock (mQueue) mQueue.Clear();
            player.NickName = "";
            player.CustomProperties.Clear();
        };
    }

    // callbacks and received messages run on the main thread, in the engine's frame
    static void post(Action action) {
        lock (mQueue) mQueue.Add(action);
    }

    static void dispatch() {
        Action[] due;
        lock (mQueue) {
            due = mQueue.ToArray();
            mQueue.Clear();
        }
        foreach (Action action in due) Engine.guard(action);
    }

    public static bool ConnectUsingSettings(string gameVersion) {
        if (mConn != null) return false;
        // Unlike PUN, which takes the server from its settings asset and connects in the
        // background, this reads PHOTON_SERVER (localhost:5055 when unset, port 5055 when none is
        // given) and blocks the caller for up to three seconds on the TCP connect; the lobby
        // counts as joined as soon as the socket opens.
        string server = Environment.GetEnvironmentVariable("PHOTON_SERVER");
        if (string.IsNullOrEmpty(server)) server = "localhost:5055";
        int colon = server.LastIndexOf(':');
        Connection conn = new Connection { tcp = new TcpClient() };
        try {
            string host = colon < 0 ? server : server.Substring(0, colon);
            int port = colon < 0 ? 5055 : int.Parse(server.Substring(colon + 1));
            if (!conn.tcp.ConnectAsync(host, port).Wait(3000)) throw new TimeoutException("no answer");
        } catch (Exception e) {
            conn.tcp.Dispose();
            Debug.Log("Photon: cannot connect to " + server + ": " + (e.InnerException ?? e).Message);
            post(() => Engine.broadcast("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect));
            return false;
        }
        conn.tcp.NoDelay = true;
        conn.writer = new StreamWriter(conn.tcp.GetStream()) { AutoFlush = true };
        mConn = conn;
        insideLobby = true;
        send(new JsonObject { ["op"] = "hello", ["ver"] = gameVersion });
        Thread reader = new Thread(() => read(conn)) { IsBackground = true };
        reader.Start();
        post(() => {
            if (mConn != conn) return;
            Engine.broadcast("OnConnectedToPhoton");
            Engine.broadcast("OnJoinedLobby");
        });
        return true;
    }

    static void read(Connection conn) {
        try {
            StreamReader reader = new StreamReader(conn.tcp.GetStream());
            string line;
            while ((line = reader.ReadLine()) != null) {
                JsonObject msg = JsonNode.Parse(line).AsObject();
                post(() => { if (mConn == conn) receive(msg); });
            }
        } catch (Exception) {
        }
        post(() => {
            if (mConn != conn) return;
            bool wasInRoom = inRoom;
            close();
            Engine.broadcast("OnConnectionFail", DisconnectCause.DisconnectByServerLogic);
            if (wasInRoom) Engine.broadcast("OnLeftRoom");
            Engine.broadcast("OnDisconnectedFromPhoton");
        });
    }

    static void close() {
        Connection conn = mConn;
        mConn = null;
        insideLobby = false;
        leftRoom();
        conn.tcp.Close();
    }

    static void leftRoom() {
        room = null;
        mPlayers.Clear();
        player.ID = -1;
    }

    public static void Disconnect() {
        if (mConn == null) return;
        bool wasInRoom = inRoom;
        close();
        post(() => {
            if (wasInRoom) Engine.broadcast("OnLeftRoom");
            Engine.broadcast("OnDisconnectedFromPhoton");
        });
    }

    public static bool LeaveRoom() {
        if (!inRoom) return false;
        Connection conn = mConn;
        send(new JsonObject { ["op"] = "leave" });
        leftRoom();
        post(() => {
            Engine.broadcast("OnLeftRoom");
            if (mConn == conn) Engine.broadcast("OnJoinedLobby");
        });
        return true;
    }

    public static bool LeaveLobby() {
        if (!insideLobby || inRoom) return false;
        insideLobby = false;
        post(() => Engine.broadcast("OnLeftLobby"));
        return true;
    }

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers) {
        JsonObject op = joinOp("random");
        if (op == null) return false;
        op["props"] = toJson(expectedCustomRoomProperties);
        op["max"] = (int)expectedMaxPlayers;
        return send(op);
    }

    /// <summary>
    /// typedLobby is ignored, so the room is not tied to a named lobby as it would be in PUN.
    /// </summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) {
        JsonObject op = joinOp("create");
        if (op == null) return false;
        roomOptions = roomOptions ?? new RoomOptions();
        op["room"] = roomName;
        op["max"] = (int)roomOptions.MaxPlayers;
        op["open"] = roomOptions.IsOpen;
        op["visible"] = roomOptions.IsVisible;
        op["props"] = toJson(roomOptions.customRoomProperties ?? new Hashtable());
        return send(op);
    }

    public static bool JoinRoom(string roomName) {
        JsonObject op = joinOp("join");
        if (op == null) return false;
        op["room"] = roomName;
        return send(op);
    }

    static JsonObject joinOp(string name) {
        if (mConn == null || inRoom) {
            Debug.LogError("Photon: " + name + " needs a connection and no room");
            return null;
        }
        return new JsonObject { ["op"] = name, ["name"] = player.NickName, ["pprops"] = toJson(player.CustomProperties) };
    }

    public static bool SetMasterClient(PhotonPlayer masterClientPlayer) {
        if (!inRoom || masterClientPlayer == null || !mPlayers.ContainsKey(masterClientPlayer.ID)) return false;
        setMaster(masterClientPlayer.ID);
        return send(new JsonObject { ["op"] = "master", ["actor"] = masterClientPlayer.ID });
    }

    static void setMaster(int id) {
        if (id == mMasterId) return;
        mMasterId = id;
        PhotonPlayer master = masterClient;
        post(() => Engine.broadcast("OnMasterClientSwitched", master));
    }

    internal static void sendRoomState(Room changed) {
        if (changed == room) send(new JsonObject { ["op"] = "room", ["open"] = changed.mOpen, ["visible"] = changed.mVisible });
    }

    internal static void sendPlayer(string nickName, Hashtable props) {
        if (inRoom) send(new JsonObject { ["op"] = "set", ["name"] = nickName, ["props"] = toJson(props) });
    }

    static bool send(JsonObject msg) {
        try {
            mConn?.writer.WriteLine(msg.ToJsonString());
            return mConn != null;
        } catch (Exception) {
            return false;
        }
    }

    static PhotonPlayer find(int id) {
        PhotonPlayer found;
        return mPlayers.TryGetValue(id, out found) ? found : null;
    }

    static PhotonPlayer addPlayer(JsonNode info) {
        int id = (int)info["actor"];
        PhotonPlayer p = player.ID == id ? player : new PhotonPlayer(false, id, (string)info["name"]);
        if (!p.IsLocal) p.CustomProperties = (Hashtable)fromJson(info["props"]);
        mPlayers[id] = p;
        return p;
    }

    static void receive(JsonObject msg) {
        string ev = (string)msg["ev"];
        if (ev == "joined") {
            Room joined = new Room { Name = (string)msg["room"], MaxPlayers = (byte)(int)msg["max"], CustomProperties = (Hashtable)fromJson(msg["props"]) };
            joined.mOpen = (bool)msg["open"];
            joined.mVisible = (bool)msg["visible"];
            room = joined;
            player.ID = (int)msg["actor"];
            mMasterId = (int)msg["master"];
            foreach (JsonNode info in msg["players"].AsArray()) addPlayer(info);
            if ((bool)msg["created"]) Engine.broadcast("OnCreatedRoom");
            Engine.broadcast("OnJoinedRoom");
        } else if (ev == "failed") {
            string op = (string)msg["op"];
            Debug.Log("Photon: " + op + " failed: " + msg["msg"]);
            object codeAndMsg = new object[] { (short)(int)msg["code"], (string)msg["msg"] };
            Engine.broadcast(op == "random" ? "OnPhotonRandomJoinFailed" : op == "create" ? "OnPhotonCreateRoomFailed" : "OnPhotonJoinRoomFailed", codeAndMsg);
        } else if (!inRoom) {
            return;
        } else if (ev == "join") {
            Engine.broadcast("OnPhotonPlayerConnected", addPlayer(msg["player"]));
        } else if (ev == "leave") {
            PhotonPlayer gone = find((int)msg["actor"]);
            mPlayers.Remove((int)msg["actor"]);
            setMaster((int)msg["master"]);
            if (gone != null) Engine.broadcast("OnPhotonPlayerDisconnected", gone);
        } else if (ev == "set") {
            PhotonPlayer p = find((int)msg["actor"]);
            if (p == null) return;
            if (msg["name"] != null) p.NickName = (string)msg["name"];
            if (msg["props"] != null) p.SetCustomProperties((Hashtable)fromJson(msg["props"]));
        } else if (ev == "room") {
            room.mOpen = (bool)msg["open"];
            room.mVisible = (bool)msg["visible"];
        } else if (ev == "master") {
            setMaster((int)msg["actor"]);
        } else if (ev == "rpc") {
            int viewId = (int)msg["view"];
            PhotonView view = UnityEngine.Object.FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.viewID == viewId);
            if (view == null) Debug.LogError("Photon: RPC " + msg["m"] + " for missing PhotonView " + viewId);
            else execute(view, (string)msg["m"], null, msg["args"].AsArray());
        }
    }

    // All, the master when that is you, and you yourself run here at once; the rest goes through the server
    internal static void rpc(PhotonView view, string method, PhotonTargets target, PhotonPlayer to, object[] args) {
        if (!inRoom) {
            Debug.LogError("PhotonView.RPC(\"" + method + "\"): " + (connected ? "not in a room" : "not connected") + "; nothing runs");
            return;
        }
        bool here = false;
        JsonNode dest = "others";
        if (to != null) {
            here = to.ID == player.ID;
            dest = here ? null : to.ID;
        } else if (target == PhotonTargets.All || target == PhotonTargets.AllBuffered) {
            here = true;
        } else if (target == PhotonTargets.MasterClient) {
            here = isMasterClient;
            dest = here ? null : "master";
        } else if (target == PhotonTargets.AllViaServer || target == PhotonTargets.AllBufferedViaServer) {
            dest = "all";
        }
        if (dest != null) {
            bool buffered = to == null && target.ToString().Contains("Buffered");
            send(new JsonObject { ["op"] = "rpc", ["to"] = dest, ["buf"] = buffered, ["view"] = view.viewID, ["m"] = method, ["args"] = toJson(args) });
        }
        if (here) execute(view, method, args ?? new object[0], null);
    }

    // runs the [PunRPC] method of that name (private too) on every behaviour of the view's object
    static void execute(PhotonView view, string method, object[] args, JsonArray received) {
        bool found = false;
        foreach (UnityEngine.MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>()) {
            if (behaviour.gameObject != view.gameObject) continue;
            MethodInfo mi = null;
            for (Type t = behaviour.GetType(); t != null && mi == null; t = t.BaseType) {
                mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == method && m.IsDefined(typeof(PunRPC), true));
            }
            if (mi == null) continue;
            found = true;
            ParameterInfo[] ps = mi.GetParameters();
            object[] values = received == null ? args : received.Select((n, i) => i < ps.Length ? fromJson(n, ps[i].ParameterType) : null).ToArray();
            if (values.Length != ps.Length) {
                Debug.LogError("Photon: RPC " + method + " takes " + ps.Length + " arguments, got " + values.Length);
                continue;
            }
            Engine.guard(() => mi.Invoke(behaviour, values));
        }
        if (!found) Debug.LogError("Photon: no [PunRPC] method \"" + method + "\" on " + view.gameObject.name);
    }

    static JsonNode toJson(object value) {
        if (value == null) return null;
        if (value is PhotonPlayer p) return new JsonObject { ["actor"] = p.ID };
        if (value is IDictionary dict) {
            JsonObject obj = new JsonObject();
            foreach (DictionaryEntry e in dict) obj[e.Key.ToString()] = toJson(e.Value);
            return obj;
        }
        if (value is Array array) return new JsonArray(array.Cast<object>().Select(toJson).ToArray());
        return JsonSerializer.SerializeToNode(value, value.GetType());
    }

    static object fromJson(JsonNode node, Type type) {
        if (node == null) return null;
        if (type == typeof(PhotonPlayer)) {
            int id = (int)node["actor"];
            return find(id) ?? new PhotonPlayer(false, id, "");
        }
        if (type.IsArray) {
            JsonArray items = node.AsArray();
            Array array = Array.CreateInstance(type.GetElementType(), items.Count);
            for (int i = 0; i < items.Count; i++) array.SetValue(fromJson(items[i], type.GetElementType()), i);
            return array;
        }
        return type == typeof(object) ? fromJson(node) : node.Deserialize(type);
    }

    /// <summary>
    /// Values typed only as object, as in custom properties, come back as string, bool, int or
    /// double, with objects as Hashtable and arrays as object[]. A float, byte or long set by one
    /// client therefore arrives as a double or int, whereas Photon's own serialization keeps the
    /// sent type.
    /// </summary>
    static object fromJson(JsonNode node) {
        if (node == null) return null;
        if (node is JsonObject obj) {
            Hashtable table = new Hashtable();
            foreach (KeyValuePair<string, JsonNode> kv in obj) table[kv.Key] = fromJson(kv.Value);
            return table;
        }
        if (node is JsonArray items) return items.Select(fromJson).ToArray();
        JsonValueKind kind = node.GetValueKind();
        if (kind == JsonValueKind.String) return (string)node;
        if (kind == JsonValueKind.True || kind == JsonValueKind.False) return (bool)node;
        int i;
        return node.AsValue().TryGetValue(out i) ? i : (object)(double)node;
    }
}
