using System.Collections.Generic;
using UnityEngine;

namespace RedRisingCards.Util
{
    /// <summary>
    /// Plays the mod's sounds at the volume given times the Sound/Volume setting. The sound files
    /// are not shipped, so each clip is a blank placeholder named for the sound.
    /// </summary>
    internal static class Sfx
    {
        private static readonly Dictionary<string, AudioClip> Clips = new Dictionary<string, AudioClip>();

        internal static void Play(string clip, float volume, float pitch)
        {
            float scaled = volume * (Plugin.SoundVolume != null ? Plugin.SoundVolume.Value : 1f);
            if (scaled <= 0f) return;
            if (!Clips.TryGetValue(clip, out AudioClip sound) || sound == null)
            {
                sound = AudioClip.Create("RR_" + clip, 1, 1, 44100, false);
                Clips[clip] = sound;
            }
            GameObject go = new GameObject("RR_Sfx_" + clip);
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = sound;
            source.volume = scaled;
            source.pitch = pitch;
            source.Play();
            Object.Destroy(go, 1f);
        }
    }
}
