/*
 * Keeps the global sensitivity and volume settings and static caches of prefabs, sprites and
 * materials keyed by resource path. Each cache starts with an "error" entry, and the global
 * loaders fall back to it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class Data : MonoBehaviour
{
   public static bool isDataReady = false;

   public static float globalSensetivity = 0.5f;
   public static float globalVolume = 0.5f;

   public static Dictionary<string, GameObject> PrefabBuffer = new Dictionary<string, GameObject>
   {
      { "error", global.GetPrefabRaw("error") }
   };

   public static Dictionary<string, Sprite> ImageBuffer = new Dictionary<string, Sprite>
   {
      { "error", global.GetImageRaw("error") }
   };

   public static Dictionary<string, Material> MaterialBuffer = new Dictionary<string, Material>
   {
      { "error", global.GetMaterialRaw("error") }
   };

   /// <summary>
   /// Applies input settings and the stored volume, then warms the sound cache with four clips
   /// through global.GetSound, and sets isDataReady only after all of that is done.
   /// </summary>
   public static void Initialize()
   {
      Inputs.InitSettings();
      AudioListener.volume = globalVolume;
      AudioListener.pause = false;
      global.GetSound("UI/Sounds/ButtonUI");
      global.GetSound("Entity/Sounds/Walk");
      global.GetSound("Entity/Sounds/Run");
      global.GetSound("Entity/Sounds/EmmiterPickUp");

      isDataReady = true;
   }
}
