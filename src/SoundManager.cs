using UnityEngine;

/// <summary>
/// Makes sounds: each one is an AudioSource on its own object, removed when stopped.
/// </summary>
public class SoundManager
{
    private class Sound : ISound
    {
        private readonly AudioSource source;

        public Sound(AudioSource source)
        {
            this.source = source;
        }

        public void Stop()
        {
            if (this.source != null)
            {
                this.source.Stop();
                Object.Destroy(this.source.gameObject);
            }
        }
    }

    /// <summary>
    /// play starts the sound at once. No clip gives a silent sound.
    /// </summary>
    public ISound CreateSound(SoundClip clip, bool play)
    {
        if (clip == null)
        {
            return new Sound(null);
        }
        AudioSource source = new GameObject("Sound " + clip.name).AddComponent<AudioSource>();
        source.clip = clip.Clip;
        source.volume = clip.Volume;
        source.loop = clip.Loop;
        if (play)
        {
            source.Play();
        }
        return new Sound(source);
    }
}
