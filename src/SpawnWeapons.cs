/*
 * On the master client only, creates one networked weapon at each spawn position with no rotation,
 * and passes each weapon's view ownership to actor number 0.
 */
using Photon.Pun;
using UnityEngine;

public class SpawnWeapons : MonoBehaviourPun
{
    public GameObject weaponAS;
    public Transform[] spawnPositions;

    void Awake()
    {      
        if (PhotonNetwork.IsMasterClient)
        {
            SpawnWeapon();
        }
    }
    void SpawnWeapon()
    {
        for(int i = 0; i < spawnPositions.Length; i++)
        {
            GameObject weapon = PhotonNetwork.Instantiate(weaponAS.name, spawnPositions[i].position, Quaternion.identity);
            weapon.GetComponent<PhotonView>().TransferOwnership(0);
        }

    }
}
