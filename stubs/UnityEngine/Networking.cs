// Stand-in of the Unity engine (UnityEngine.Networking: UNET in host mode and UnityWebRequest over
// HttpClient), written for running the game's scripts here.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute { public string hook; }
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute { public int channel; }
    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { public int channel; }
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerCallbackAttribute : Attribute { }

    public struct NetworkInstanceId
    {
        readonly uint id;
        public NetworkInstanceId(uint value) { id = value; }
        public uint Value => id;
        public override bool Equals(object o) => o is NetworkInstanceId n && n.id == id;
        public override int GetHashCode() => (int)id;
        public override string ToString() => id.ToString();
    }

    public sealed class NetworkIdentity : Behaviour
    {
        [NonSerialized] internal NetworkInstanceId id;
        public NetworkInstanceId netId => id;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        [NonSerialized] Dictionary<FieldInfo, object> seen;
        public bool isServer { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
        public bool hasAuthority { get; internal set; }
        public virtual int GetNetworkChannel() => 0;
        public virtual float GetNetworkSendInterval() => 0.1f;

        static readonly Dictionary<Type, (FieldInfo field, MethodInfo hook)[]> hooks = new Dictionary<Type, (FieldInfo, MethodInfo)[]>();
        static (FieldInfo, MethodInfo)[] Hooks(Type type)
        {
            if (hooks.TryGetValue(type, out var h)) return h;
            var l = new List<(FieldInfo, MethodInfo)>();
            for (var t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var a = f.GetCustomAttribute<SyncVarAttribute>();
                    if (a == null || string.IsNullOrEmpty(a.hook)) continue;
                    MethodInfo m = null;
                    for (var x = type; x != null && m == null; x = x.BaseType)
                        foreach (var mi in x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (mi.Name == a.hook && mi.GetParameters().Length == 1) { m = mi; break; }
                    if (m != null) l.Add((f, m));
                }
            return hooks[type] = l.ToArray();
        }

        // Runs once after Update and once after LateUpdate: a changed [SyncVar(hook)] field gets
        // its old value back, then hook(newValue) runs, then the field holds the new value.
        internal static void CheckSyncVars()
        {
            foreach (var go in Engine.Objects.ToArray())
            {
                if (!go.Live) continue;
                foreach (var c in go.components.ToArray())
                {
                    if (!(c is NetworkBehaviour nb) || nb.destroyed || !nb.awoken) continue;
                    var hs = Hooks(nb.GetType());
                    if (hs.Length == 0) continue;
                    nb.seen ??= new Dictionary<FieldInfo, object>();
                    foreach (var (f, m) in hs)
                    {
                        object now = f.GetValue(nb);
                        if (!nb.seen.TryGetValue(f, out var old)) { nb.seen[f] = now; continue; }
                        if (Equals(now, old)) continue;
                        f.SetValue(nb, old);
                        Engine.Call(() => m.Invoke(nb, new[] { now }));
                        f.SetValue(nb, now);
                        nb.seen[f] = now;
                    }
                }
            }
        }
    }

    // A connection to the server; the host's own one is in NetworkServer.localConnections.
    public class NetworkConnection { internal GameObject player; }
    public class NetworkClient { }

    // Host mode only: Listen opens no socket, and the only clients are the host's own.
    public static class NetworkServer
    {
        static uint next;
        static readonly Dictionary<NetworkInstanceId, GameObject> spawned = new Dictionary<NetworkInstanceId, GameObject>();
        public static bool active { get; private set; }
        public static List<NetworkConnection> localConnections { get; } = new List<NetworkConnection>();
        public static bool Listen(int serverPort) => active = true;

        // Every spawned object runs on the server.
        public static void Spawn(GameObject obj)
        {
            // This stub adds a NetworkIdentity when the object has none and spawns even when the
            // server is not active. UNET's Spawn logs an error and spawns nothing in both cases.
            var ni = obj.GetComponent<NetworkIdentity>() ?? obj.AddComponent<NetworkIdentity>();
            if (ni.id.Value == 0) ni.id = new NetworkInstanceId(++next);
            spawned[ni.id] = obj;
            foreach (var nb in obj.GetComponents<NetworkBehaviour>()) nb.isServer = true;
        }

        // Spawns the connection's player; on one of the host's own connections it is the local
        // player and has authority. A connection whose player still lives takes no other.
        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            if (conn.player) return false;
            conn.player = player;
            Spawn(player);
            bool local = localConnections.Contains(conn);
            foreach (var nb in player.GetComponents<NetworkBehaviour>()) nb.isLocalPlayer = nb.hasAuthority = local;
            return true;
        }

        internal static GameObject Find(NetworkInstanceId id) => spawned.TryGetValue(id, out var go) && go ? go : null;
        internal static void Reset() { next = 0; spawned.Clear(); active = false; localConnections.Clear(); }
    }

    public static class ClientScene
    {
        public static GameObject FindLocalObject(NetworkInstanceId netId) => NetworkServer.Find(netId);

        // The host's own client: a local connection on the server.
        public static NetworkClient ConnectLocalServer()
        {
            NetworkServer.localConnections.Add(new NetworkConnection());
            return new NetworkClient();
        }
    }

    public class DownloadHandler
    {
        internal string body = "";
        public string text => body;
    }

    public class UnityWebRequestAsyncOperation
    {
        internal Task task;
        internal void Wait() { try { task?.Wait(TimeSpan.FromSeconds(60)); } catch (AggregateException) { } }
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Requests here end after 30 seconds with the error "Request timeout", unlike Unity, whose
        /// default timeout of zero sets no limit.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly string url;
        readonly WWWForm form;
        bool netError, httpError;
        string err;
        readonly DownloadHandler handler = new DownloadHandler();

        UnityWebRequest(string url, WWWForm form) { this.url = url; this.form = form; }
        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, formData);

        public bool isNetworkError => netError;
        public bool isHttpError => httpError;
        public string error => err;
        public DownloadHandler downloadHandler => handler;

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation { task = Send() };

        async Task Send()
        {
            try
            {
                var content = new FormUrlEncodedContent(form?.fields ?? new List<KeyValuePair<string, string>>());
                using var resp = await client.PostAsync(url, content).ConfigureAwait(false);
                handler.body = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                int code = (int)resp.StatusCode;
                if (code >= 400) { httpError = true; err = $"HTTP/1.1 {code} {resp.ReasonPhrase}"; }
            }
            catch (Exception e)
            {
                netError = true;
                // Every failure other than a timeout is reported as a failed connection, whereas
                // Unity gives distinct messages, for example for a host name that cannot be
                // resolved.
                err = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host";
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub, while Unity's releases the request's native
        /// resources.
        /// </summary>
        public void Dispose() { }
    }
}
