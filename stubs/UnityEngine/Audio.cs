// Stand-in of the Unity engine (UnityEngine.Audio: AudioMixer), written for running the game's
// scripts here. Exposed parameters are stored for the host to read.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        public AudioMixer(string name = "AudioMixer") { this.name = name; }
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}
