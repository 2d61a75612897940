/*
 * Settings panel layer: it toggles its own visibility, writes slider changes to Data, PlayerPrefs
 * and the listener volume, and restores defaults of 0.5.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISettingsController : UILayer
{
    public static UISettingsController instance;
    public Slider sensSl;
    public Slider volumeSl;

    public void Settings()
    {
        if (gameObject.activeInHierarchy)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }
        Stats.de_soundUI();
    }

    public void ChangeSens()
    {
        // Saved immediately, and StartRequired reads "sens" back on the next scene start.
        Data.globalSensetivity = sensSl.value;
        PlayerPrefs.SetFloat("sens", Data.globalSensetivity);
        PlayerPrefs.Save();
    }

    public void ChangeVolume()
    {
        Data.globalVolume = volumeSl.value;
        PlayerPrefs.SetFloat("volume", Data.globalVolume);
        PlayerPrefs.Save();
        // Applied to the listener at once, so the slider change is heard immediately.
        AudioListener.volume = Data.globalVolume;
    }

    public void ResetSettings()
    {
        Data.globalSensetivity = 0.5f;
        Data.globalVolume = 0.5f;
        // DeleteAll wipes every key, including "save", before the defaults are written back;
        // "gameEnter" ends up present, so StartRequired later takes its non-first-launch branch.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetInt("gameEnter", 0);
        PlayerPrefs.SetFloat("sens", Data.globalSensetivity);
        PlayerPrefs.SetFloat("volume", Data.globalVolume);
        PlayerPrefs.SetString("save", "");
        PlayerPrefs.Save();
        sensSl.value = Data.globalSensetivity;
        volumeSl.value = Data.globalVolume;
        AudioListener.volume = Data.globalVolume;
        AudioListener.pause = false;
    }
}
