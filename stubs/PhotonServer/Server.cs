// Stand-in for the Photon server (PUN's master and game server) on loopback: rooms, matchmaking and the RPC relay
// for the PUN client stand-in (stubs/Photon), one JSON message a line over TCP, at the port PHOTON_SERVER=host:port names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

namespace PhotonServer {
public class LoopbackServer {
    class Client {
        public TcpClient tcp;
        public StreamWriter writer;
        public string version = "";
        public Room room;
        public int actor;
        public string name = "";
        public JsonObject props = new JsonObject();
    }

    class Room {
        public string name, version;
        public int max, lastActor, master;
        public bool open = true, visible = true;
        public JsonObject props;
        public List<Client> players = new List<Client>();
        public List<KeyValuePair<int, string>> buffered = new List<KeyValuePair<int, string>>();
    }

    readonly TcpListener mListener;
    readonly object mLock = new object();
    readonly List<Room> mRooms = new List<Room>();
    readonly List<Client> mClients = new List<Client>();

    public int port { get { return ((IPEndPoint)mListener.LocalEndpoint).Port; } }

    // port 0 picks a free one
    public LoopbackServer(IPAddress address, int port) {
        mListener = new TcpListener(address, port);
        mListener.Start();
        new Thread(accept) { IsBackground = true }.Start();
    }

    public void stop() {
        mListener.Stop();
        lock (mLock) {
            foreach (Client c in mClients) c.tcp.Close();
        }
    }

    void accept() {
        try {
            while (true) {
                TcpClient tcp = mListener.AcceptTcpClient();
                tcp.NoDelay = true;
                Client c = new Client { tcp = tcp, writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true } };
                lock (mLock) mClients.Add(c);
                new Thread(() => serve(c)) { IsBackground = true }.Start();
            }
        } catch (Exception) {
        }
    }

    void serve(Client c) {
        try {
            StreamReader reader = new StreamReader(c.tcp.GetStream());
            string line;
            while ((line = reader.ReadLine()) != null) {
                lock (mLock) handle(c, JsonNode.Parse(line).AsObject());
            }
        } catch (Exception) {
        }
        lock (mLock) {
            if (c.room != null) log(c, "dropped from");
            leave(c, true);
            mClients.Remove(c);
        }
        c.tcp.Close();
    }

    void handle(Client c, JsonObject msg) {
        Room r = c.room;
        switch ((string)msg["op"]) {
        case "hello":
            c.version = (string)msg["ver"] ?? "";
            break;
        case "random":
            int max = (int?)msg["max"] ?? 0;
            JsonObject want = msg["props"] as JsonObject ?? new JsonObject();
            r = mRooms.FirstOrDefault(x => x.open && x.visible && x.version == c.version && !full(x) && (max == 0 || x.max == max)
                && want.All(kv => x.props[kv.Key]?.ToJsonString() == kv.Value?.ToJsonString()));
            if (r == null) fail(c, "random", 32760, "no open room matches");
            else join(c, r, msg, false);
            break;
        case "create":
            string name = (string)msg["room"];
            if (string.IsNullOrEmpty(name)) name = Guid.NewGuid().ToString("N");
            if (find(name, c) != null) {
                fail(c, "create", 32766, "a room named " + name + " exists");
                break;
            }
            r = new Room { name = name, version = c.version, max = (int?)msg["max"] ?? 0, open = (bool?)msg["open"] ?? true,
                visible = (bool?)msg["visible"] ?? true, props = (msg["props"] as JsonObject ?? new JsonObject()).DeepClone().AsObject() };
            mRooms.Add(r);
            join(c, r, msg, true);
            break;
        case "join":
            r = find((string)msg["room"], c);
            if (r == null || full(r) || !r.open) fail(c, "join", r == null ? 32758 : full(r) ? 32765 : 32764, r == null ? "room not found" : full(r) ? "room full" : "room closed");
            else join(c, r, msg, false);
            break;
        case "leave":
            log(c, "left");
            leave(c, false);
            break;
        case "set":
            if (r == null) break;
            if (msg["name"] != null) c.name = (string)msg["name"];
            if (msg["props"] is JsonObject props) merge(c.props, props);
            sendAll(r, c, new JsonObject { ["ev"] = "set", ["actor"] = c.actor, ["name"] = msg["name"]?.DeepClone(), ["props"] = msg["props"]?.DeepClone() });
            break;
        case "room":
            if (r == null) break;
            r.open = (bool)msg["open"];
            r.visible = (bool)msg["visible"];
            sendAll(r, c, new JsonObject { ["ev"] = "room", ["open"] = r.open, ["visible"] = r.visible });
            break;
        case "master":
            int actor = (int)msg["actor"];
            if (r == null || !r.players.Any(p => p.actor == actor)) break;
            r.master = actor;
            sendAll(r, c, new JsonObject { ["ev"] = "master", ["actor"] = actor });
            break;
        case "rpc":
            if (r == null) break;
            JsonNode to = msg["to"];
            bool buffered = (bool?)msg["buf"] ?? false;
            foreach (string key in new[] { "op", "to", "buf" }) msg.Remove(key);
            msg["ev"] = "rpc";
            msg["from"] = c.actor;
            string line = msg.ToJsonString();
            string target = to.ToJsonString();
            foreach (Client p in r.players) {
                if (target == "\"all\"" || target == "\"others\"" && p != c || target == "\"master\"" && p.actor == r.master
                    || target == p.actor.ToString()) send(p, line);
            }
            if (buffered) r.buffered.Add(new KeyValuePair<int, string>(c.actor, line));
            break;
        }
    }

    bool full(Room r) { return r.max > 0 && r.players.Count >= r.max; }

    Room find(string name, Client c) { return mRooms.FirstOrDefault(x => x.name == name && x.version == c.version); }

    void merge(JsonObject into, JsonObject props) {
        foreach (KeyValuePair<string, JsonNode> kv in props) {
            if (kv.Value == null) into.Remove(kv.Key);
            else into[kv.Key] = kv.Value.DeepClone();
        }
    }

    JsonObject info(Client c) {
        return new JsonObject { ["actor"] = c.actor, ["name"] = c.name, ["props"] = c.props.DeepClone() };
    }

    void join(Client c, Room r, JsonObject msg, bool created) {
        leave(c, false);
        c.room = r;
        c.actor = ++r.lastActor;
        c.name = (string)msg["name"] ?? "";
        c.props = new JsonObject();
        if (msg["pprops"] is JsonObject props) merge(c.props, props);
        r.players.Add(c);
        if (r.players.Count == 1) r.master = c.actor;
        send(c, new JsonObject { ["ev"] = "joined", ["created"] = created, ["room"] = r.name, ["max"] = r.max, ["open"] = r.open,
            ["visible"] = r.visible, ["props"] = r.props.DeepClone(), ["actor"] = c.actor, ["master"] = r.master,
            ["players"] = new JsonArray(r.players.Select(p => (JsonNode)info(p)).ToArray()) });
        foreach (KeyValuePair<int, string> rpc in r.buffered) send(c, rpc.Value);
        sendAll(r, c, new JsonObject { ["ev"] = "join", ["player"] = info(c) });
        log(c, created ? "created and joined" : "joined");
    }

    // a leave or a dropped connection: the others hear of it; the master passes to the lowest actor number
    void leave(Client c, bool dropped) {
        Room r = c.room;
        if (r == null) return;
        c.room = null;
        r.players.Remove(c);
        // A leaving actor's buffered RPCs are always dropped, whatever cleanupCacheOnLeave the
        // client chose, since create reads no such option.
        r.buffered.RemoveAll(b => b.Key == c.actor);
        if (r.players.Count == 0) {
            mRooms.Remove(r);
            return;
        }
        if (r.master == c.actor) r.master = r.players.Min(p => p.actor);
        sendAll(r, null, new JsonObject { ["ev"] = "leave", ["actor"] = c.actor, ["master"] = r.master, ["dropped"] = dropped });
    }

    // codes as Photon's: 32760 no match found, 32766 room exists, 32758 not found, 32765 full, 32764 closed
    void fail(Client c, string op, int code, string why) {
        send(c, new JsonObject { ["ev"] = "failed", ["op"] = op, ["code"] = code, ["msg"] = why });
        Console.WriteLine("photon: " + op + " failed: " + why);
    }

    void sendAll(Room r, Client except, JsonObject msg) {
        string line = msg.ToJsonString();
        foreach (Client p in r.players) if (p != except) send(p, line);
    }

    void send(Client c, JsonObject msg) { send(c, msg.ToJsonString()); }

    void send(Client c, string line) {
        try {
            c.writer.WriteLine(line);
        } catch (Exception) {
        }
    }

    void log(Client c, string what) {
        Console.WriteLine("photon: actor " + c.actor + " '" + c.name + "' " + what + " room " + c.room?.name + " (" + c.room?.players.Count + "/" + c.room?.max + ")");
    }
}

public static class Program {
    public static void Main(string[] args) {
        string server = Environment.GetEnvironmentVariable("PHOTON_SERVER");
        if (string.IsNullOrEmpty(server)) server = "localhost:5055";
        int colon = server.LastIndexOf(':');
        IPAddress address;
        if (!IPAddress.TryParse(colon < 0 ? server : server.Substring(0, colon), out address)) address = IPAddress.Loopback;
        LoopbackServer loopback = new LoopbackServer(address, colon < 0 ? 5055 : int.Parse(server.Substring(colon + 1)));
        Console.WriteLine("Photon server stand-in listening on " + address + ":" + loopback.port + " (PHOTON_SERVER=" + server + "); Ctrl+C stops it");
        Thread.Sleep(Timeout.Infinite);
    }
}
}
