/*
 * Fades a scene in when it wakes: the black overlay's alpha falls from 1 to 0 while the listener
 * volume rises to Data.globalVolume over end seconds, then the overlay is hidden and audio is
 * unpaused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SceneFader : MonoBehaviour
{
    public Image fade;
    public float end = 1f;
    public float start = 0f;

    private void Awake() {
        StartCoroutine(Fade());
    }

    IEnumerator Fade()
    {
        AudioListener.volume = 0;
        fade.gameObject.SetActive(true);
        Color color = Color.black;
        while (start < end)
        {
            start = Math.Clamp(start + Time.deltaTime, 0, end);
            // Example: with end 1 and start 0.25, alpha is 0.75 and the volume is a quarter of
            // globalVolume.
            color.a = 1f - (start / end);
            fade.color = color;
            AudioListener.volume = (start / end) * Data.globalVolume;
            yield return null;
        }
        fade.gameObject.SetActive(false);
        AudioListener.volume = Data.globalVolume;
        AudioListener.pause = false;
    }
}
