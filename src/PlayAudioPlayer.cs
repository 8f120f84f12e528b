/*
 * Plays the sound named by step at this object's position when its trigger touches anything tagged
 * Ground or Environment, using the AudioManagerPlayer found on a parent.
 */
using Photon.Pun;
using UnityEngine;

public class PlayAudioPlayer : MonoBehaviourPun
{

    private AudioManagerPlayer audioManagerPlayer => GetComponentInParent<AudioManagerPlayer>();
    public string step;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Ground") || other.CompareTag("Environment"))
        {
            audioManagerPlayer.PlaySound(step, transform.position);
        }
    }
}
