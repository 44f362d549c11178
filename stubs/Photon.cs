// Stand-in for Photon PUN (Photon.Pun, Photon.Realtime): this client alone in a local room in place
// of the Photon server. Views with owners and IDs, RPCs run for the clients their target reaches
// (parameters Photon can't serialize are refused), instantiation of prefabs registered by name, and
// a stream that writes and reads values in order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Realtime
{
    public class Player
    {
        public string NickName = "";
        public int ActorNumber;
        public bool IsLocal;
    }
}

namespace Photon.Pun
{
    using Photon.Realtime;

    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PunRPC : Attribute { }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public struct PhotonMessageInfo { }

    public class PhotonStream
    {
        private readonly List<object> data;
        private int read;
        public PhotonStream(bool write, object[] incomingData)
        {
            IsWriting = write;
            data = new List<object>(incomingData ?? new object[0]);
        }
        public bool IsWriting { get; }
        public bool IsReading => !IsWriting;
        public void SendNext(object obj) => data.Add(obj);
        public object ReceiveNext() => read < data.Count ? data[read++] : throw new IndexOutOfRangeException("Read past the end of the stream.");
        public object[] ToArray() => data.ToArray();
    }

    public class PhotonView : MonoBehaviour
    {
        public int ViewID;
        /// <summary>Null for a scene object, which the master client controls.</summary>
        public Player Owner { get; internal set; }
        public bool IsMine => Owner == null ? PhotonNetwork.IsMasterClient : Owner.IsLocal;

        /// <summary>Types Photon can send as RPC parameters; any other is refused when the call is sent.</summary>
        private static readonly Type[] sendable = { typeof(byte), typeof(bool), typeof(short), typeof(int), typeof(long), typeof(float), typeof(double), typeof(string), typeof(Vector2), typeof(Vector3), typeof(Quaternion), typeof(Player) };

        /// <summary>Runs the [PunRPC] method on this object now when the target reaches this client;
        /// Others reach nobody, as nobody else is in the room.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            var unsendable = parameters.FirstOrDefault(p => p != null && !sendable.Contains(p.GetType()));
            if (unsendable != null) throw new ArgumentException("cannot serialize(): " + unsendable.GetType());
            bool here = target == RpcTarget.MasterClient ? PhotonNetwork.IsMasterClient : target != RpcTarget.Others && target != RpcTarget.OthersBuffered;
            if (!here) return;
            var found = GetComponents<MonoBehaviour>()
                .SelectMany(c => c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(m => m.Name == methodName && m.IsDefined(typeof(PunRPC)) && m.GetParameters().Length == parameters.Length)
                    .Select(m => (c, m))).ToList();
            if (found.Count == 0) throw new MissingMethodException("PhotonView with ID " + ViewID + " has no RPC method " + methodName);
            foreach (var (component, method) in found) method.Invoke(component, parameters);
        }
    }

    public class AppSettings
    {
        public string AppIdChat = "";
    }

    public class ServerSettings
    {
        public AppSettings AppSettings = new AppSettings();
    }

    /// <summary>Prefabs that PhotonNetwork.Instantiate may clone, by name.</summary>
    public class DefaultPool
    {
        public readonly Dictionary<string, GameObject> ResourceCache = new Dictionary<string, GameObject>();
    }

    public static class PhotonNetwork
    {
        private static bool offlineMode;
        private static string nickName = "";
        private static int lastPlayerView, lastSceneView;

        public static ServerSettings PhotonServerSettings { get; private set; } = new ServerSettings();
        public static DefaultPool PrefabPool { get; private set; } = new DefaultPool();
        public static Player LocalPlayer { get; private set; }
        public static bool InRoom => offlineMode;
        public static bool IsMasterClient => InRoom;

        public static string NickName
        {
            get => nickName;
            set { nickName = value; if (LocalPlayer != null) LocalPlayer.NickName = value; }
        }

        /// <summary>On: this client joins a local room of its own and is its master client.</summary>
        public static bool OfflineMode
        {
            get => offlineMode;
            set
            {
                offlineMode = value;
                LocalPlayer = value ? new Player { NickName = nickName, ActorNumber = 1, IsLocal = true } : null;
            }
        }

        internal static void Reset()
        {
            OfflineMode = false;
            nickName = "";
            lastPlayerView = lastSceneView = 0;
            PhotonServerSettings = new ServerSettings();
            PrefabPool = new DefaultPool();
        }

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null) =>
            InRoom ? Spawn(prefabName, position, rotation, LocalPlayer) : null;

        public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null) =>
            IsMasterClient ? Spawn(prefabName, position, rotation, null) : null;

        private static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, Player owner)
        {
            if (!PrefabPool.ResourceCache.TryGetValue(prefabName, out var prefab))
                throw new ArgumentException("No prefab registered as \"" + prefabName + "\".");
            var clone = UnityEngine.Object.Instantiate(prefab, position, rotation);
            foreach (var view in Host.Tree(clone).SelectMany(o => o.GetComponents<PhotonView>()))
            {
                view.Owner = owner;
                view.ViewID = owner == null ? ++lastSceneView + 500 : owner.ActorNumber * 1000 + ++lastPlayerView;
            }
            return clone;
        }
    }
}
