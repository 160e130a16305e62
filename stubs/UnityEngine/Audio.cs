// Stand-in for the Unity engine: audio sources that play through their clip's length as frames pass,
// clips, mixers with exposed parameters and mixer groups.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying { get; private set; }
        public float time { get; private set; }

        public void Play()
        {
            time = 0;
            isPlaying = clip != null;
        }

        internal void Advance(float deltaTime)
        {
            if (!isPlaying) return;
            time += deltaTime;
            if (time >= clip.length) isPlaying = false;
        }
    }

    public class AudioReverbZone : Behaviour
    {
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        /// <summary>The exposed parameters; only these can be set or read.</summary>
        public Dictionary<string, float> exposedParameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            if (!exposedParameters.ContainsKey(name)) return false;
            exposedParameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => exposedParameters.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
    }
}
