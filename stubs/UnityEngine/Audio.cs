// Stand-in of the Unity engine (UnityEngine.Audio: AudioMixer), written for running the game's
// scripts here. Nothing is heard, so an exposed parameter's value is taken and dropped.

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        public AudioMixer(string name = "AudioMixer") { this.name = name; }
        public bool SetFloat(string name, float value) => true;
    }
}
