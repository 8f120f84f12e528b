// Stand-in for Photon PUN 2 (Photon.Pun behaviours, callbacks, streams, RPC types): not the real client; no sockets, one client in-process.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public class MonoBehaviourPun : MonoBehaviour
    {
        private PhotonView pvCache;
        public PhotonView photonView
        {
            get
            {
                if (pvCache == null) pvCache = GetComponent<PhotonView>();
                return pvCache;
            }
        }
    }

    /// <summary>
    /// In PUN this class registers itself as a callback target in OnEnable and removes itself in
    /// OnDisable, but this stub registers nothing. PhotonNetwork.Raise finds targets by search
    /// instead, and only the callbacks listed here exist.
    /// </summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
        public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public interface IPunPrefabPool
    {
        GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
        void Destroy(GameObject gameObject);
    }

    // A writer's ToArray() is what a reader gets, in order.
    public class PhotonStream
    {
        private readonly List<object> data = new List<object>();
        private int readIndex;

        public PhotonStream(bool write, object[] incomingData)
        {
            IsWriting = write;
            if (incomingData != null) data.AddRange(incomingData);
        }

        public bool IsWriting { get; }
        public bool IsReading => !IsWriting;
        public int Count => data.Count;
        public void SendNext(object obj) => data.Add(obj);
        public object ReceiveNext() => readIndex < data.Count ? data[readIndex++] : null;
        public object[] ToArray() => data.ToArray();
    }

    public struct PhotonMessageInfo
    {
        public readonly Player Sender;
        public readonly PhotonView photonView;

        public PhotonMessageInfo(Player sender, PhotonView view)
        {
            Sender = sender;
            photonView = view;
        }
    }

    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

    public enum OwnershipOption { Fixed, Takeover, Request }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }
}
