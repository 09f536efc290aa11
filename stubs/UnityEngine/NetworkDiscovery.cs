// Stand-in of UNET's NetworkDiscovery (UnityEngine.Networking) for one process: each broadcast is
// handed to every listener. A server started with StartAsServer hands its broadcastData, from the
// address "127.0.0.1", to every running client's OnReceivedBroadcast once each frame (in its
// Update), as UNET's LAN broadcast would every broadcastInterval.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkDiscovery : MonoBehaviour
    {
        static readonly List<NetworkDiscovery> listeners = new List<NetworkDiscovery>();

        public string broadcastData = "HELLO";

        public bool running { get; private set; }
        public bool isServer { get; private set; }
        public bool isClient { get; private set; }

        public bool StartAsServer()
        {
            if (running) return false;
            running = isServer = true;
            return true;
        }

        public bool StartAsClient()
        {
            if (running) return false;
            running = isClient = true;
            listeners.Add(this);
            return true;
        }

        public void StopBroadcast()
        {
            listeners.Remove(this);
            running = isServer = isClient = false;
        }

        public virtual void OnReceivedBroadcast(string fromAddress, string data) { }

        void Update()
        {
            if (!isServer) return;
            foreach (NetworkDiscovery listener in listeners.ToArray())
            {
                if (listener && listener.isClient) listener.OnReceivedBroadcast("127.0.0.1", broadcastData);
            }
        }

        void OnDestroy()
        {
            StopBroadcast();
        }
    }
}
