/*
 * Places each player's avatar at a lobby spawn point. The master client gives every player a
 * "SpawnIndex" custom property by their order in PlayerList, and reassigns all of them whenever
 * anyone joins or leaves. After a half-second wait, each client reads its own index and
 * instantiates its avatar there over the network. An avatar is spawned only once, so later
 * reassignments do not move it.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class LobbySpawnPlayers : MonoBehaviourPunCallbacks
{
    public GameObject playerPrefab;
    public Transform[] spawnPositions;

    private Dictionary<int, int> playerSpawnIndices = new Dictionary<int, int>();

    private void Awake()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            AssignSpawnIndices();
        }

        StartCoroutine(SpawnPlayerWithDelay());
    }

    private IEnumerator SpawnPlayerWithDelay()
    {
        // The wait gives the master's SpawnIndex time to arrive. If it is still missing or out of
        // range afterwards, nothing is spawned.
        yield return new WaitForSeconds(0.5f);
        if (PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("SpawnIndex", out object index) && index is int spawnIndex)
        {
            if (spawnIndex >= 0 && spawnIndex < spawnPositions.Length)
            {
                Transform spawnPoint = spawnPositions[spawnIndex];
                GameObject player = PhotonNetwork.Instantiate(playerPrefab.name, spawnPoint.position, spawnPoint.rotation);
                PhotonNetwork.LocalPlayer.TagObject = player;

                SetTagRecursively(player, "Player");
            }
        }
    }

    private void SetTagRecursively(GameObject player, string tag)
    {
        player.tag = tag;
        foreach (Transform child in player.transform)
        {
            SetTagRecursively(child.gameObject, tag);
        }
    }

    private void AssignSpawnIndices()
    {
        Player[] players = PhotonNetwork.PlayerList;

        for (int i = 0; i < players.Length; i++)
        {
            // Wraps around when players outnumber points: with 3 points, players 0 to 3 get 0, 1,
            // 2, 0.
            int spawnIndex = i % spawnPositions.Length;
            Hashtable customProps = new Hashtable { { "SpawnIndex", spawnIndex } };
            players[i].SetCustomProperties(customProps);
        }
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        base.OnPlayerEnteredRoom(newPlayer);
        if (PhotonNetwork.IsMasterClient)
        {
            AssignSpawnIndices();
        }
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        base.OnPlayerLeftRoom(otherPlayer);
        if (PhotonNetwork.IsMasterClient)
        {
            AssignSpawnIndices();
        }
    }
}
