/*
 * Plays a player's sounds by clip ID, at a fixed volume for the owner and with distance-based
 * volume for other clients. PlaySound plays the clip at once and stores it as the current clip.
 * The Photon serialization then sends that clip once to observers, who replay it through the same
 * PlaySoundLocally path.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class AudioManagerPlayer : MonoBehaviourPun, IPunObservable
{
    [System.Serializable]
    public class AudioClipEntry
    {
        public string clipId;
        public AudioClip audioClip;
        public AudioSource audioSource;
    }
    public AudioSource[] audioSources;
    public List<AudioClipEntry> audioClips = new List<AudioClipEntry>();

    private Dictionary<string, (AudioClip, AudioSource)> audioClipDictionary = new Dictionary<string, (AudioClip, AudioSource)>();

    public float minDistance = 5f;
    public float maxDistance = 25f;
    public float maxDistanceFire = 50f;
    private float volume = 0.5f;

    private string currentClipId;
    private Vector3 currentSoundPosition;

    void Start()
    {
        foreach (var entry in audioClips)
        {
            // Dictionary.Add throws on a duplicate clipId, so every entry's ID must be unique.
            audioClipDictionary.Add(entry.clipId, (entry.audioClip, entry.audioSource));
        }

        // audioSources needs at least three entries, routed to the Steps, Weapon and Scream mixer
        // groups, and each group must exist.
        audioSources[0].outputAudioMixerGroup = GameManager.Instance.audioMixer.FindMatchingGroups("Steps")[0];
        audioSources[1].outputAudioMixerGroup = GameManager.Instance.audioMixer.FindMatchingGroups("Weapon")[0];
        audioSources[2].outputAudioMixerGroup = GameManager.Instance.audioMixer.FindMatchingGroups("Scream")[0];
    }

    public void PlaySound(string clipID, Vector3 soundPosition)
    {
        currentClipId = clipID;
        currentSoundPosition = soundPosition;

        PlaySoundLocally();
    }

    public void PlaySoundForMe(string clipID, float v=1)
    {
        if (photonView.IsMine)
        {
            // An unknown clipID throws KeyNotFoundException, and on non-owners nothing plays.
            var (clip, source) = audioClipDictionary[clipID];
            source.PlayOneShot(clip, v);
        }
    }

    void PlaySoundLocally()
    {
        var (clip, source) = audioClipDictionary[currentClipId];

        if (photonView.IsMine)
        {
            volume = 0.5f;
        }
        else
        {
            // The local player's transform is read from the Photon TagObject. If it is unset or
            // not a Transform, the volume falls back to 1.
            Transform localPlayerTransform = PhotonNetwork.LocalPlayer.TagObject as Transform;
            float maxMyDistance;

            if (currentClipId == "AS_Fire")
            {
                maxMyDistance = maxDistanceFire;
                source.maxDistance = maxMyDistance;
            }
            else
            {
                maxMyDistance = maxDistance;
                source.maxDistance = maxMyDistance;
            }

            if (localPlayerTransform != null)
            {
                float distance = Vector3.Distance(localPlayerTransform.position, currentSoundPosition);

                if (distance < minDistance)
                {
                    volume = 1f;
                }
                else if (distance > maxMyDistance)
                {
                    volume = 0f;
                }
                else
                {
                    // This is a linear falloff. With min 5 and max 25, a distance of 15 gives 1 -
                    // 10/20 = 0.5. For AS_Fire with max 50 it gives 1 - 10/45 ≈ 0.78.
                    volume = Mathf.Clamp01(1f - (distance - minDistance) / (maxMyDistance - minDistance));
                }
            }
            else
            {
                print("localPlayerTransform not found");
                volume = 1f;
            }
        }

        source.spatialBlend = 1f;
        source.minDistance = minDistance;
        source.PlayOneShot(clip, volume);
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            stream.SendNext(currentClipId);
            stream.SendNext(currentSoundPosition);
            // Each sound is sent once; until the next one the stream carries no clip
            currentClipId = null;
        }
        else
        {
            currentClipId = (string)stream.ReceiveNext();
            currentSoundPosition = (Vector3)stream.ReceiveNext();

            // A null ID means nothing new was sent, so nothing plays.
            if (currentClipId != null)
            {
                PlaySoundLocally();
            }
        }
    }
}
