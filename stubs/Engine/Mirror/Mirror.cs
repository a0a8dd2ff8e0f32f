// Stand-in for Mirror, the networking library: client and server live in one process and a message
// crosses on the next frame, both ways; no sockets. A client started while no server listens stops
// being active on the next frame, as a failed connection does.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public interface NetworkMessage
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Set by whoever spawns the player object for this client.
        /// </summary>
        public bool isLocalPlayer { get; set; }
    }

    /// <summary>
    /// The link between the server and the one client of this process.
    /// </summary>
    public class NetworkConnectionToClient
    {
        public bool isAuthenticated;

        public void Send<T>(T message) where T : struct, NetworkMessage
        {
            NetworkLoop.Post(() =>
            {
                if (NetworkClient.connection == this)
                {
                    NetworkClient.Handle(message);
                }
            });
        }
    }

    internal static class NetworkLoop
    {
        static List<Action> queue = new List<Action>();

        internal static void Post(Action delivery)
        {
            queue.Add(delivery);
        }

        /// <summary>
        /// Hands on what was sent before this frame.
        /// </summary>
        internal static void EarlyUpdate()
        {
            List<Action> due = queue;
            queue = new List<Action>();
            foreach (Action delivery in due)
            {
                delivery();
            }
        }
    }

    public static class NetworkClient
    {
        static readonly Dictionary<Type, Delegate> handlers = new Dictionary<Type, Delegate>();
        internal static NetworkConnectionToClient connecting;
        public static NetworkConnectionToClient connection { get; internal set; }

        public static bool active
        {
            get { return connecting != null || connection != null; }
        }

        public static bool isConnecting
        {
            get { return connecting != null; }
        }

        public static void RegisterHandler<T>(Action<T> handler) where T : struct, NetworkMessage
        {
            handlers[typeof(T)] = handler;
        }

        public static void Send<T>(T message) where T : struct, NetworkMessage
        {
            NetworkConnectionToClient from = connection;
            if (from == null)
            {
                Debug.LogError("NetworkClient.Send: not connected");
                return;
            }
            NetworkLoop.Post(() =>
            {
                if (connection == from)
                {
                    NetworkServer.Handle(from, message);
                }
            });
        }

        internal static void Handle<T>(T message)
        {
            if (handlers.TryGetValue(typeof(T), out Delegate handler))
            {
                ((Action<T>)handler)(message);
            }
        }

        internal static void Disconnect()
        {
            connecting = null;
            connection = null;
        }

        public static void Shutdown()
        {
            Disconnect();
            handlers.Clear();
        }
    }

    public static class NetworkServer
    {
        static readonly Dictionary<Type, Delegate> handlers = new Dictionary<Type, Delegate>();

        public static bool active { get; private set; }

        public static void Listen()
        {
            active = true;
        }

        public static void RegisterHandler<T>(Action<NetworkConnectionToClient, T> handler) where T : struct, NetworkMessage
        {
            handlers[typeof(T)] = handler;
        }

        internal static void Handle<T>(NetworkConnectionToClient connection, T message)
        {
            if (active && handlers.TryGetValue(typeof(T), out Delegate handler))
            {
                ((Action<NetworkConnectionToClient, T>)handler)(connection, message);
            }
        }

        public static void Shutdown()
        {
            active = false;
            handlers.Clear();
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public NetworkAuthenticator authenticator;

        /// <summary>
        /// Connecting now; on the next frame connected to the server of this process and handed to
        /// the authenticator, or no longer active when no server listens.
        /// </summary>
        public void StartClient()
        {
            NetworkConnectionToClient attempt = new NetworkConnectionToClient();
            NetworkClient.connecting = attempt;
            if (authenticator != null)
            {
                authenticator.OnStartClient();
            }
            NetworkLoop.Post(() =>
            {
                if (NetworkClient.connecting != attempt)
                {
                    return;
                }
                NetworkClient.connecting = null;
                if (!NetworkServer.active)
                {
                    Debug.Log("Client could not connect: no server is listening.");
                    return;
                }
                NetworkClient.connection = attempt;
                if (authenticator != null)
                {
                    authenticator.OnClientAuthenticate();
                }
            });
        }

        public void StopClient()
        {
            NetworkClient.Disconnect();
        }
    }

    public abstract class NetworkAuthenticator : MonoBehaviour
    {
        public virtual void OnStartClient()
        {
        }

        public virtual void OnClientAuthenticate()
        {
        }

        protected void ClientAccept()
        {
            // This stub only marks the connection as authenticated; Mirror's ClientAccept also
            // raises OnClientAuthenticated so the manager can continue.
            NetworkClient.connection.isAuthenticated = true;
        }

        protected void ClientReject()
        {
            Debug.Log("Authentication rejected by the server.");
            NetworkClient.Disconnect();
        }
    }
}
