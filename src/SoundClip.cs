using UnityEngine;

/// <summary>
/// A sound asset: the clip with its volume and whether it loops.
/// </summary>
public class SoundClip : ScriptableObject
{
    [SerializeField]
    private AudioClip _clip;
    [SerializeField]
    private float _volume = 1f;
    [SerializeField]
    private bool _loop;

    public AudioClip Clip
    {
        get
        {
            return this._clip;
        }
    }

    public float Volume
    {
        get
        {
            return this._volume;
        }
    }

    public bool Loop
    {
        get
        {
            return this._loop;
        }
    }
}
