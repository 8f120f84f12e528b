/*
 * Declares an empty Photon-view component with no fields or behaviour.
 */
using Photon.Pun;
using UnityEngine;

public class DestroyLobbyPlayer : MonoBehaviourPun
{
    
}
