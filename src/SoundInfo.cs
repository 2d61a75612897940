/*
 * Pairs a clip with its playback volume for ChangeSound.
 */
using UnityEngine;

public class SoundInfo
{
    public AudioClip clip;
    public float volume = 1f;

    public SoundInfo(AudioClip clip, float volume = 1f){
        this.clip = clip;
        this.volume = volume;
    }
}
