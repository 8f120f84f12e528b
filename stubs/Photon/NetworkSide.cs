// Stand-in for Photon PUN 2: the network side (not PUN API), playing the other clients for the host and tests. No sockets.
using System;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public static class NetworkSide
    {
        // A room held by a remote player (actor 1, its master); the local client is not in it. Null when the name is taken.
        public static Player OpenRoom(string roomName, string nickName, int maxPlayers = 4)
        {
            if (PhotonNetwork.rooms.ContainsKey(roomName)) return null;
            var room = new Room(roomName, maxPlayers);
            PhotonNetwork.rooms[roomName] = room;
            return room.Add(new Player(0, nickName));
        }

        // A remote player joins the local client's room (null when it is closed or full).
        public static Player Join(string nickName)
        {
            Room room = PhotonNetwork.CurrentRoom ?? throw new InvalidOperationException("NetworkSide.Join: the local client is not in a room.");
            if (!room.CanJoin) return null;
            Player player = room.Add(new Player(0, nickName));
            PhotonNetwork.Raise(c => c.OnPlayerEnteredRoom(player));
            return player;
        }

        // A remote player leaves; its instantiated objects are destroyed and its other views lose their owner (PUN's cleanup); the master is always the lowest actor left.
        public static void Leave(Player player)
        {
            Room room = player?.room;
            if (room == null || player == PhotonNetwork.LocalPlayer) return;
            room.Players.Remove(player.ActorNumber);
            player.room = null;
            if (room.Players.Count == 0) PhotonNetwork.rooms.Remove(room.Name);
            if (room != PhotonNetwork.CurrentRoom) return;
            foreach (PhotonView view in UnityEngine.Object.FindObjectsOfType<PhotonView>())
            {
                if (view.ViewID / 1000 == player.ActorNumber) UnityEngine.Object.Destroy(view.gameObject);
                else if (view.Owner == player) view.Owner = null;
            }
            PhotonNetwork.Raise(c => c.OnPlayerLeftRoom(player));
        }

        public static GameObject Instantiate(Player owner, string prefabName, Vector3 position, Quaternion rotation)
        {
            return PhotonNetwork.InstantiateFor(owner, prefabName, position, rotation);
        }

        // Disconnects and forgets rooms, players and the nickname; PrefabPool stays.
        public static void Reset()
        {
            PhotonNetwork.rooms.Clear();
            PhotonNetwork.CurrentRoom = null;
            PhotonNetwork.IsConnected = false;
            PhotonNetwork.LocalPlayer = new Player(-1, null);
            PhotonNetwork.AutomaticallySyncScene = false;
        }
    }
}
