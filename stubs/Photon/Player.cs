// Stand-in for Photon PUN 2 (Photon.Realtime: Player, Room, RoomOptions): not the real client; no sockets, one client in-process.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber { get; internal set; }
        public string NickName { get; set; }
        public Hashtable CustomProperties { get; } = new Hashtable();
        public object TagObject { get; set; }
        internal Room room;

        internal Player(int actorNumber, string nickName)
        {
            ActorNumber = actorNumber;
            NickName = nickName;
        }

        public bool IsLocal => this == PhotonNetwork.LocalPlayer;
        public bool IsMasterClient => room != null && room.MasterActor == ActorNumber;

        // Merges (a null value removes the key); in the local client's room the change is reported to the callbacks.
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null) return false;
            // Unlike PUN online, where a room member's change is applied and reported once the
            // server echoes it back, this stub merges the change and fires
            // OnPlayerPropertiesUpdate right away, inside this call.
            Room.Merge(CustomProperties, propertiesToSet);
            if (room != null && room == PhotonNetwork.CurrentRoom)
            {
                var changed = new Hashtable(propertiesToSet);
                PhotonNetwork.Raise(c => c.OnPlayerPropertiesUpdate(this, changed));
            }
            return true;
        }

        public override string ToString() => $"#{ActorNumber:00} '{NickName}'";
    }

    public class Room
    {
        public string Name { get; }
        public Hashtable CustomProperties { get; } = new Hashtable();
        public bool IsOpen { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public int MaxPlayers { get; set; }
        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public int PlayerCount => Players.Count;
        internal int nextActor = 1;
        internal readonly Dictionary<int, int> viewCounters = new Dictionary<int, int>();

        internal Room(string name, int maxPlayers)
        {
            Name = name;
            MaxPlayers = maxPlayers;
        }

        internal int MasterActor => Players.Count == 0 ? 0 : Players.Keys.Min();
        internal bool CanJoin => IsOpen && (MaxPlayers <= 0 || Players.Count < MaxPlayers);

        internal Player Add(Player player)
        {
            player.ActorNumber = nextActor++;
            player.room = this;
            Players[player.ActorNumber] = player;
            return player;
        }

        public Player GetPlayer(int id) => Players.TryGetValue(id, out Player player) ? player : null;

        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null) return false;
            Merge(CustomProperties, propertiesToSet);
            // The change is already merged and OnRoomPropertiesUpdate fires at once here, whereas
            // PUN online waits for the server's event.
            if (this == PhotonNetwork.CurrentRoom)
            {
                var changed = new Hashtable(propertiesToSet);
                PhotonNetwork.Raise(c => c.OnRoomPropertiesUpdate(changed));
            }
            return true;
        }

        internal static void Merge(Hashtable target, Hashtable changes)
        {
            foreach (var pair in changes)
            {
                if (pair.Value == null) target.Remove(pair.Key);
                else target[pair.Key] = pair.Value;
            }
        }
    }

    public class RoomOptions
    {
        public int MaxPlayers;
    }
}
