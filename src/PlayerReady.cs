/*
 * Photon RPC that writes a "Ready" custom property for the player with the given actor number,
 * skipping an actor no longer in the room.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

public class PlayerReady : MonoBehaviourPun
{
    [PunRPC]
    void UpdatePlayerReadyState(int actorNumber, bool ready)
    {
        Player player = PhotonNetwork.CurrentRoom.GetPlayer(actorNumber);

        if (player != null)
        {
            Hashtable customProps = new Hashtable { { "Ready", ready } };

            player.SetCustomProperties(customProps);
        }
    }
}
