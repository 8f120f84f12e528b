// Stand-in for UnityEngine / UnityEngine.Audio (Unity engine): clips, sources that print what they play, mixers.
// No sound is played. Not the real engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public float spatialBlend;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public AudioMixerGroup outputAudioMixerGroup;
        public AudioClip lastClip { get; private set; }
        public float lastVolume { get; private set; }
        public int playCount { get; private set; }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            lastClip = clip;
            lastVolume = volumeScale;
            playCount++;
            Console.WriteLine($"{gameObject.name} plays {clip?.name} at volume {volumeScale.ToString("0.##", CultureInfo.InvariantCulture)}");
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixer : Object
    {
        readonly List<AudioMixerGroup> groups;
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        public AudioMixer(params string[] groupNames) { groups = groupNames.Select(n => new AudioMixerGroup { name = n }).ToList(); }
        /// <summary>
        /// Any name is stored and true is returned, unlike Unity, which returns false for a
        /// parameter that is not exposed.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
        /// <summary>
        /// Only groups whose name equals subPath exactly are returned, unlike Unity, which matches
        /// subPath against group paths.
        /// </summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => groups.Where(g => g.name == subPath).ToArray();
    }
}
