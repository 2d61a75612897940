/*
 * Keeps the object active only in release builds, or only outside them when releaseObject is
 * false.
 */
using UnityEngine;

public class ReleaseSwitcher : MonoBehaviour
{
    public bool releaseObject = true;

    void Awake()
    {
        if (Stats.release)
        {
            gameObject.SetActive(releaseObject);
        }
        else
        {
            gameObject.SetActive(!releaseObject);
        }
    }
}
