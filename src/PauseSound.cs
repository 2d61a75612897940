/*
 * Pauses and resumes this object's AudioSource when the pause and resume broadcasts fire, and
 * listens only while the component is enabled.
 */
using UnityEngine;

public class PauseSound : MonoBehaviour
{
    AudioSource audioS;

    void OnEnable()
    {
        StatsMain.de_Pause += Pause;
        StatsMain.de_Resume += Resume;
    }

    void OnDisable()
    {
        StatsMain.de_Pause -= Pause;
        StatsMain.de_Resume -= Resume;
    }

    void Awake()
    {
        audioS = GetComponent<AudioSource>();
    }

    void Pause()
    {
        audioS.Pause();
    }

    void Resume()
    {
        audioS.UnPause();
    }
}
