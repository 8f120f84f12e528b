/*
 * Spawns the local player's avatar over the network at the spawn point matching its actor number,
 * and stores the avatar's transform in TagObject.
 */
using Photon.Pun;
using UnityEngine;

public class SpawnPlayers : MonoBehaviourPun
{
    public GameObject playerPrefab;
    public Transform[] spawnPoints;

    void Awake()
    {
        // Actor 1 gets spawnPoints[0]. An actor number past the array, such as 6 with four points,
        // gets a random point instead.
        int index = PhotonNetwork.LocalPlayer.ActorNumber - 1;

        if (index < 0 || index >= spawnPoints.Length)
        {
            index = Random.Range(0, spawnPoints.Length);
        }

        GameObject player = PhotonNetwork.Instantiate(playerPrefab.name, spawnPoints[index].position, spawnPoints[index].rotation);
        // The player's view stays with the local player, who controls it.
        player.GetComponent<PhotonView>().TransferOwnership(PhotonNetwork.LocalPlayer);
        PhotonNetwork.LocalPlayer.TagObject = player.transform;
    }
}
