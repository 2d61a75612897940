/*
 * Plays one-shot sounds by spawning a temporary positioned AudioSource that destroys itself when
 * its clip ends. The list overload picks a random clip and forwards it to the single-clip
 * overload. That overload warns on a null clip before handing off to PlaySoundTemp, where a null
 * clip falls back to errorSound at the position and returns null.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public static Dictionary<string, SoundInfo> SoundsBuffer = new Dictionary<string, SoundInfo> {
        {"error", new SoundInfo(global.GetSoundRaw("error"))}
    };
    public static AudioClip errorSound;
    /// <summary>
    /// Reuses an existing source: it swaps the clip and volume, then restarts playback.
    /// </summary>
    public static void ChangeSound(AudioSource audioSource, SoundInfo data)
    {
        audioSource.clip = data.clip;
        audioSource.volume = data.volume;
        audioSource.Play();
    }

    public static bool PlaySound(List<AudioClip> clips, Vector3 pos, float volume = 1f)
    {
        bool Error() {
            global.WarningSound("No sounds");
            return false;
        }
        if (clips == null)
        {
            return Error();
        }
        // An empty list is rejected because Next(0) returns 0 and clips[0] would then throw.
        if (clips.Count == 0)
        {
            return Error();
        }
        // A null clip here makes the single-clip overload return null, which reads as false.
        return PlaySound(clips[new System.Random().Next(clips.Count)], pos, volume);
    }

    public static AudioSource PlaySound(AudioClip clip, Vector3 pos, float volume = 1f, float spatialBlend = 0.8f, Transform parent = null)
    {
        if (clip == null)
        {
            global.WarningSound($"at {pos}");
        }
        return PlaySoundTemp(clip, pos, volume, spatialBlend, parent);
    }

    static AudioSource PlaySoundTemp(AudioClip clip, Vector3 position, float volume = 1f, float spatialBlend = 1f, Transform parent = null)
    {
        if (clip == null)
        {
            AudioSource.PlayClipAtPoint(errorSound, position, volume);
            return null;
        }
        // Each sound gets its own object, so its position, parent and destruction timing are
        // independent of other sounds.
        GameObject newObj = new GameObject("TempAudio");
        newObj.transform.position = position;
        // With a parent the sound follows that object; null leaves it at the scene root.
        newObj.transform.parent = parent;
        AudioSource aS = newObj.AddComponent<AudioSource>();
        aS.clip = clip;
        aS.spatialBlend = spatialBlend;
        aS.volume = volume;
        aS.rolloffMode = AudioRolloffMode.Logarithmic;
        // Logarithmic rolloff between 0 and 100 units; beyond maxDistance the volume stops
        // falling.
        aS.minDistance = 0f;
        aS.maxDistance = 100f;
        aS.Play();
        // The object is destroyed after clip.length seconds, which ends the source along with it.
        GameObject.Destroy(newObj, clip.length);
        return aS;
    }
}
