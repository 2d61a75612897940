/*
 * Keeps one persistent loader that fades the screen to black and the audio to silence over one
 * second, loads a scene by build index asynchronously, then restores input. The first instance
 * survives scene changes, and later copies destroy themselves in Awake. Stats creates one from a
 * prefab if none exists yet.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SceneLoader : MonoBehaviour
{
    public static SceneLoader instance;
    public Image fade;
    public EventSystem eventSystem;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            // Later copies remove themselves at once and return before DontDestroyOnLoad, so only
            // the first loader persists.
            DestroyImmediate(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
        fade.gameObject.SetActive(false);
    }

    public void Load(int sceneId)
    {
        StartCoroutine(LoadLevel(sceneId));
    }

    IEnumerator LoadLevel(int sceneId, bool isMenu = false)
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        fade.color = new Color(0, 0, 0, 0);
        fade.gameObject.SetActive(true);
        float startVolume = AudioListener.volume;
        (float start, float delay, float end) GetTimings(float _delay) {
            (float start, float delay, float end) timings = (Time.time, _delay, 0f);
            timings.end = timings.start + timings.delay;
            return timings;
        }
        // Example: called at Time.time 5, timings are (5, 1, 6); at 5.5 val is 0.5, so the volume
        // is halved and the overlay is half opaque.
        var timings = GetTimings(1f);
        while (Time.time <= timings.end)
        {
            float val = (Time.time - timings.start) / timings.delay;
            AudioListener.volume = startVolume * (1 - val);
            fade.color = new Color(0, 0, 0, val);
            yield return null;
        }
        // Snaps to full black, since the last frame's val can fall short of 1.
        fade.color = Color.black;
        // UI input stays off while the scene loads and comes back afterwards.
        eventSystem.gameObject.SetActive(false);
        AsyncOperation loading = SceneManager.LoadSceneAsync(sceneId);
        while (!loading.isDone) yield return null;
        Debug.Log($"Loaded in {Time.time} s");
        // Every load sets the state to Playing, and the menu controller later switches it to Menu
        // in its own Start.
        Stats.instance.gameState = GameStates.Playing;
        fade.gameObject.SetActive(false);
        eventSystem.gameObject.SetActive(true);
        // Build index 0 is treated as the menu, where the cursor is unlocked and shown.
        if (isMenu || SceneManager.GetActiveScene().buildIndex == 0)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }
}
