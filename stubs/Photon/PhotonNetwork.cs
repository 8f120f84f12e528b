// Stand-in for Photon PUN 2 (Photon.Pun.PhotonNetwork): not the real client; no sockets, one client in-process,
// the server's bookkeeping (rooms, players, properties) in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        internal static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();

        public static Player LocalPlayer { get; internal set; } = new Player(-1, null);
        public static string NickName { get => LocalPlayer.NickName; set => LocalPlayer.NickName = value; }
        public static bool IsConnected { get; internal set; }
        public static Room CurrentRoom { get; internal set; }
        public static bool InRoom => CurrentRoom != null;
        public static bool IsMasterClient => CurrentRoom != null && LocalPlayer.IsMasterClient;
        public static Player[] PlayerList => CurrentRoom == null ? new Player[0] : CurrentRoom.Players.Values.OrderBy(p => p.ActorNumber).ToArray();
        public static bool AutomaticallySyncScene { get; set; }
        public static IPunPrefabPool PrefabPool { get; set; }

        /// <summary>
        /// PUN connects in the background and calls OnConnectedToMaster later, but this stub
        /// connects at once and raises the callback before returning.
        /// </summary>
        public static bool ConnectUsingSettings()
        {
            IsConnected = true;
            Raise(c => c.OnConnectedToMaster());
            return true;
        }

        /// <summary>
        /// In this stub a null, empty or taken name returns false. PUN instead has the server name
        /// the room for null or empty, and it reports a taken name through OnCreateRoomFailed.
        /// </summary>
        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null)
        {
            if (!CanMatch("CreateRoom") || string.IsNullOrEmpty(roomName) || rooms.ContainsKey(roomName)) return false;
            var room = new Room(roomName, roomOptions?.MaxPlayers ?? 0);
            rooms[roomName] = room;
            Enter(room);
            return true;
        }

        public static bool JoinRoom(string roomName)
        {
            if (!CanMatch("JoinRoom") || roomName == null || !rooms.TryGetValue(roomName, out Room room) || !room.CanJoin) return false;
            Enter(room);
            return true;
        }

        public static bool LeaveRoom()
        {
            Room room = CurrentRoom;
            if (room == null) return false;
            foreach (PhotonView view in UnityEngine.Object.FindObjectsOfType<PhotonView>())
                if (view.ViewID >= 1000) UnityEngine.Object.Destroy(view.gameObject); // PUN's cleanup of networked objects on leaving
            room.Players.Remove(LocalPlayer.ActorNumber);
            if (room.Players.Count == 0) rooms.Remove(room.Name);
            LocalPlayer.room = null;
            LocalPlayer.ActorNumber = -1;
            CurrentRoom = null;
            Raise(c => c.OnLeftRoom());
            return true;
        }

        public static void LoadLevel(string levelName) => SceneManager.LoadScene(levelName);

        /// <summary>
        /// group and data are ignored in this stub, unlike PUN, which passes data to the new object
        /// as instantiation data.
        /// </summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            return InstantiateFor(LocalPlayer, prefabName, position, rotation);
        }

        public static void Destroy(GameObject targetGo) => UnityEngine.Object.Destroy(targetGo);

        static bool CanMatch(string what)
        {
            if (IsConnected && CurrentRoom == null) return true;
            Debug.LogError($"{what} failed: " + (IsConnected ? "already in a room." : "not connected (call ConnectUsingSettings first)."));
            return false;
        }

        static void Enter(Room room)
        {
            room.Add(LocalPlayer);
            CurrentRoom = room;
            Raise(c => c.OnJoinedRoom());
        }

        internal static GameObject InstantiateFor(Player owner, string prefabName, Vector3 position, Quaternion rotation)
        {
            if (CurrentRoom == null || PrefabPool == null)
            {
                Debug.LogError($"Instantiate of '{prefabName}' failed: " + (CurrentRoom == null ? "not in a room." : "no PrefabPool set."));
                return null;
            }
            GameObject go = PrefabPool.Instantiate(prefabName, position, rotation);
            if (go == null) return null;
            PhotonView view = go.GetComponent<PhotonView>();
            if (view != null)
            {
                CurrentRoom.viewCounters.TryGetValue(owner.ActorNumber, out int n);
                CurrentRoom.viewCounters[owner.ActorNumber] = ++n;
                view.ViewID = owner.ActorNumber * 1000 + n;
                view.Owner = owner;
            }
            go.name = prefabName + "(Clone)";
            go.SetActive(true);
            return go;
        }

        // Raises a callback on every enabled MonoBehaviourPunCallbacks of active objects (snapshot taken first).
        internal static void Raise(Action<MonoBehaviourPunCallbacks> call)
        {
            foreach (MonoBehaviourPunCallbacks target in UnityEngine.Object.FindObjectsOfType<MonoBehaviourPunCallbacks>())
                if (target != null && target.enabled && target.gameObject.activeInHierarchy) call(target);
        }
    }
}
