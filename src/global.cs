/*
 * Static toolkit shared across the game. It provides flag-gated warning and error logging, random
 * helpers built mostly on one shared System.Random, and resource loaders that cache assets in the
 * Data and SoundManager dictionaries. Prefab, sprite and sound loads fall back to those
 * dictionaries' "error" entries, while material loads return null. It also covers NavMesh path
 * length, debug visualisation with primitives, raycasts, facing and layer assignment. DebugGrid3D
 * fills the sphere array that DebugOverlapBoxRecolor recolours, so it must run first.
 */
using UnityEngine;
using UnityEngine.AI;

public class global : MonoBehaviour
{
   #region ---=== VARS ===---

   public static bool debug = false;

   /// <summary>
   /// Each flag gates both the Warning and the Error logger of its category; the loaders call only
   /// the Warning ones.
   /// </summary>
   public static bool debugPrefab = false;
   public static bool debugImages = false;
   public static bool debugSounds = false;
   public static bool debugMaterial = false;
   public static bool debugAI = true;
   public static bool debugLoad = true;


   public static float effectPowerDown_em = 0.1f;
   public static float effectStrengthDown_em = 0.01f;
   public static float fadeTimeUI = 0.2f;


   /// <summary>
   /// The integer, percent and R100 helpers all draw from this one instance; Precision alone uses
   /// UnityEngine.Random.
   /// </summary>
   static System.Random random = new System.Random();
   #region Grid

   /// <summary>
   /// Created when the class is first used, as the parent of the spheres made by DebugGrid3D.
   /// </summary>
   public static GameObject Grid3D = new GameObject("Grid3D");
   /// <summary>
   /// Entries stay null until DebugGrid3D fills them.
   /// </summary>
   public static GameObject[,,] Grid3Dgo = new GameObject[21, 21, 21];

   #endregion Grid

   #endregion ---=== VARS ===---

   #region ---=== Debug ===---

   public static void WarningPrefab(string name = "") { if (debugPrefab) Debug.LogWarning("Warning (Prefab): " + name); }
   public static void WarningImage(string name = "") { if (debugImages) Debug.LogWarning("Warning (Image): " + name); }
   public static void WarningSound(string name = "") { if (debugSounds) Debug.LogWarning("Warning (Sound): " + name); }
   public static void WarningMaterial(string name = "") { if (debugMaterial) Debug.LogWarning("Warning (Material): " + name); }
   public static void WarningAI(string name = "") { if (debugAI) Debug.LogWarning("Warning (AI): " + name); }
   public static void WarningLoad(string name = "") { if (debugLoad) Debug.LogWarning("Warning (Load): " + name); }

   public static void ErrorPrefab(string name = "") { if (debugPrefab) Debug.LogError("Error (Prefab): " + name + " !"); }
   public static void ErrorImage(string name = "") { if (debugImages) Debug.LogError("Error (Image): " + name + " !"); }
   public static void ErrorSound(string name = "") { if (debugSounds) Debug.LogError("Error (Sound): " + name + " !"); }
   public static void ErrorMaterial(string name = "") { if (debugMaterial) Debug.LogError("Error (Material): " + name + ") !"); }
   public static void ErrorAI(string name = "") { if (debugAI) Debug.LogError("Error (AI): " + name + " !"); }
   public static void ErrorLoad(string name = "") { if (debugLoad) Debug.LogError("Error (Load): " + name + " !"); }

   #endregion ---=== Debug ===---

   #region -==- Random -==-

   /// <summary>
   /// True when R(2) returns 1, a 50 percent chance.
   /// </summary>
   public static bool B()
   {
      if (R(2) >= 1) return true;
      return false;
   }

   /// <summary>
   /// True when R(100) is below percent: 30 gives 30 of 100 outcomes, 0 never does, and 100 or more
   /// always does.
   /// </summary>
   public static bool B(int percent)
   {
      if (R(100) >= percent) return false;
      return true;
   }

   /// <returns>[0, 0.99]</returns>
   public static float R() { return random.Next(100) / 100f; }

   /// <returns>[0, range-1]</returns>
   public static int R(int range) { return random.Next(range); }

   /// <returns>[start, end-1]</returns>
   public static int R(int start, int end) { return random.Next(start, end); }

   /// <returns>[0%, 100%]</returns>
   public static bool Chance(int percent) { return random.Next(100) < System.Math.Clamp(percent, 0, 100); }

   /// <returns>[0%, 100%]</returns>
   public static bool Chance(float percent) { return 100 * R() < System.Math.Clamp(percent, 0, 100); }

   /// <summary>
   /// Inclusive at both ends: Rq(3) returns -3 to 3, seven values.
   /// </summary>
   public static int Rq(int range) { return random.Next(-range, range + 1); }

   /// <returns>(0, 1)</returns>
   public static float R100()
   {
      int percent = 100;
      // An integer in [1, 99] less a fraction in [0, 100/101], scaled by 1/100 into (0, 1).
      return (random.Next(1, percent) - random.Next(101) / 101.0f) / percent;
   }

   /// <summary>
   /// Precision of all of the percent
   /// </summary>
   public static float R100p()
   {
      int percent = 100;
      // Draws from -10000 to 10000, then divides by 101 and by 100, so results span about -0.990
      // to 0.990 in steps of about 0.0001.
      return 1.0f * random.Next(-100 * percent, +100 * percent + 1) / (percent + 1) / 100.0f;
   }

   #endregion

   #region -==- Math -==-
   /// <summary>
   /// Clamps to [0, 1].
   /// </summary>
   public static float Saturate(float value)
   {
      if (value < 0) return 0;
      if (value > 1) return 1;
      return value;
   }

   public static float Precision(float value)
   {
      // With value 0.05, returns a float between -0.05 and 0.05.
      return Random.Range(-value, value);
   }

   #endregion Math

   #region ---=== GET ===---

   /// <summary>
   /// This a mesh with 2 polygons with size 1x1 
   /// </summary>
   public static Mesh CreateQuadMesh()
   {
      // Vertices lie in the XY plane, centred on the origin, and the UVs map the corners to 0..1.
      // The two triangles wind clockwise as seen from -Z, which is the side Unity renders.
      Mesh m = new Mesh();
      m.vertices = new Vector3[]{
           new Vector3(-0.5f, -0.5f, 0),
           new Vector3(0.5f, -0.5f, 0),
           new Vector3(-0.5f, 0.5f, 0),
           new Vector3(0.5f, 0.5f, 0)
          };
      m.uv = new Vector2[]{
             new Vector2 (0, 0),
             new Vector2 (1, 0),
             new Vector2(0, 1),
             new Vector2 (1, 1)
         };
      m.triangles = new int[] { 0, 2, 1, 2, 3, 1 };
      return m;

   }

   public static Vector3 isLookAtEntity(GameObject go)
   {
      // Half the height of the child named "mesh", along the object's up axis; throws if that
      // child or its Renderer is missing.
      return go.transform.Find("mesh").GetComponent<Renderer>().bounds.extents.y * go.transform.up;
   }

   public static Color ColorDeselect(Color color)
   {
      // Raises RGB by 10 percent and lowers alpha by 10 percent. Channels are not clamped, so a
      // red of 0.95 becomes about 1.045.
      color.r *= 1.1f;
      color.g *= 1.1f;
      color.b *= 1.1f;
      color.a *= 0.9f;
      return color;
   }

   public static GameObject GetPrefab(string path)
   {
      // Loads from Resources on every call and records the asset in PrefabBuffer only the first
      // time; the buffer is not read on success.
      GameObject obj = Resources.Load<GameObject>(path ?? "");
      if (obj != null)
      {
         if (!Data.PrefabBuffer.ContainsKey(path)) Data.PrefabBuffer.Add(path, obj);
      }
      else
      {
         WarningPrefab(path ?? "");
         return Data.PrefabBuffer["error"];
      }
      return obj;
   }

   public static GameObject GetPrefabRaw(string path)
   {
      // Unlike GetPrefab, this never writes to the cache; Data uses it to seed the error entries.
      GameObject obj = Resources.Load<GameObject>(path ?? "");
      if (obj == null)
      {
         WarningPrefab(path);
         return Data.PrefabBuffer["error"];
      }
      return obj;
   }

   public static Sprite GetImage(string path)
   {
      // The cache is checked before loading, so each sprite path is loaded from Resources once.
      if (Data.ImageBuffer.ContainsKey(path)) return Data.ImageBuffer[path];
      Sprite sprite = Resources.Load<Sprite>(path ?? "");
      if (sprite != null)
      {
         Data.ImageBuffer.Add(path, sprite);
         return sprite;
      }
      WarningImage(path ?? "");
      return Data.ImageBuffer["error"];
   }

   public static Sprite GetImageRaw(string path)
   {
      Sprite sprite = Resources.Load<Sprite>(path ?? "");
      if (sprite == null)
      {
         WarningImage(path);
         return Data.ImageBuffer["error"];
      }
      return sprite;
   }
   public static AudioClip GetSound(string path)
   {
      // Clips are cached in SoundManager.SoundsBuffer wrapped in SoundInfo, and a miss returns
      // that buffer's "error" clip.
      if (SoundManager.SoundsBuffer.ContainsKey(path)) return SoundManager.SoundsBuffer[path].clip;
      AudioClip audioClip = Resources.Load<AudioClip>(path ?? "");
      if (audioClip != null)
      {
         if (!SoundManager.SoundsBuffer.ContainsKey(path)) SoundManager.SoundsBuffer.Add(path, new SoundInfo(audioClip, 1));
         return audioClip;
      }
      WarningSound(path ?? "");
      return SoundManager.SoundsBuffer["error"].clip;
   }

   public static AudioClip GetSoundRaw(string path)
   {
      // Never reads or writes the cache; a missing clip still falls back to the cached error clip.
      AudioClip audio = Resources.Load<AudioClip>(path ?? "");
      if (audio == null)
      {
         WarningSound(path);
         return SoundManager.SoundsBuffer["error"].clip;
      }
      return audio;
   }

   public static Material GetMaterial(string path)
   {
      // Cached like GetImage, but a missing material returns null with no fallback, so callers
      // must handle null.
      if (Data.MaterialBuffer.ContainsKey(path)) return Data.MaterialBuffer[path];
      Material mat = Resources.Load<Material>(path ?? "");
      if (mat != null)
      {
         if (!Data.MaterialBuffer.ContainsKey(path)) Data.MaterialBuffer.Add(path, mat);
         return mat;
      }
      WarningMaterial(path ?? "");
      return null;
   }

   public static Material GetMaterialRaw(string path)
   {
      Material mat = Resources.Load<Material>(path ?? "");
      if (mat == null)
      {
         WarningMaterial(path);
         return null;
      }
      return mat;
   }

   public static float MavMeshPathLength(NavMeshAgent agent)
   {
      // Sums the straight segments between path corners: corners (0,0,0), (3,0,4), (3,0,10) give 5
      // + 6 = 11. Returns 0 when there is no path or only one corner.
      if (!agent.hasPath || agent.path.corners.Length < 2) return 0f;
      float lengthSoFar = 0f;
      for (int i = 0; i < agent.path.corners.Length - 1; i++)
      {
         lengthSoFar += Vector3.Distance(agent.path.corners[i], agent.path.corners[i + 1]);
      }
      return lengthSoFar;
   }
   #endregion ---=== GET ===---

   #region ---=== SHOW ===---

   public static void DebugOverlapBoxRecolor(BoxCollider col)
   {

      // Resets every grid sphere to Blueprint, which requires DebugGrid3D to have filled Grid3Dgo
      // first.
      for (int x = 0; x < Grid3Dgo.GetLength(0); x++)
      {
         for (int y = 0; y < Grid3Dgo.GetLength(1); y++)
         {
            for (int z = 0; z < Grid3Dgo.GetLength(2); z++)
            {
               Grid3Dgo[x, y, z].GetComponent<Renderer>().material = GetMaterial("Blueprint");
            }
         }
      }

      Collider[] hitColliders = new Collider[10000];
      // The box uses the collider's centre offset, half its size and the object's rotation, and at
      // most 10000 hits are recorded. The grid spheres keep their colliders, so the ones inside
      // the box turn BlueprintRed.
      int numColliders = Physics.OverlapBoxNonAlloc(col.gameObject.transform.position + col.center, 0.5f * col.size, hitColliders, col.gameObject.transform.rotation);
      int i = 0;

      while (i < numColliders)
      {
         if (hitColliders[i].TryGetComponent(out Renderer renderer)) renderer.material = GetMaterial("BlueprintRed");
         ++i;
      }
   }

   public static void DebugOverlapBox(BoxCollider col)
   {
      // Skips inactive objects, then logs the name of each collider the box overlaps.
      if (!col.gameObject.activeInHierarchy) return;
      Collider[] hitColliders = new Collider[10000];
      int numColliders = Physics.OverlapBoxNonAlloc(col.gameObject.transform.position + col.center, 0.5f * col.size, hitColliders, col.gameObject.transform.rotation);
      int i = 0;

      while (i < numColliders)
      {

         Debug.Log(hitColliders[i].gameObject.name ?? "");
         ++i;
      }
   }



   public static void DebugGrid3D(Vector3 pos)
   {
      for (int x = 0; x < Grid3Dgo.GetLength(0); x++)
      {
         for (int y = 0; y < Grid3Dgo.GetLength(1); y++)
         {
            for (int z = 0; z < Grid3Dgo.GetLength(2); z++)
            {
               // Places 21 spheres per axis, 0.5 apart, with index 10 at pos, so the grid spans 5
               // units either side. Each call creates 9261 new spheres and overwrites the stored
               // references.
               Grid3Dgo[x, y, z] = DebugSpherePhysic(pos + 0.5f * new Vector3(x - 10, y - 10, z - 10));
               Grid3Dgo[x, y, z].GetComponent<Renderer>().material = GetMaterial("blueprint");
               Grid3Dgo[x, y, z].transform.parent = Grid3D.transform;
            }
         }
      }
   }

   public static GameObject DebugSpherePhysic(Vector3 position, float r = 0.2f)
   {
      // Keeps the primitive's collider, unlike DebugSphere, so the sphere takes part in physics
      // queries.
      GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
      sphere.transform.position = position;
      sphere.transform.localScale = r * Vector3.one;
      return sphere;
   }

   public static void DebugSphere(Vector3 position, float r = 0.2f, float time = 0.1f)
   {
      GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
      // The collider is removed at once so the marker cannot affect physics, and the sphere is
      // destroyed after time seconds.
      DestroyImmediate(go.GetComponent<Collider>());
      go.transform.position = position;
      go.transform.localScale = r * Vector3.one;
      Destroy(go, time);
   }

   public static void DebugSphere(Transform transform)
   {
      // Same kind of marker at a transform's position, with a fixed 0.5 scale, and never
      // destroyed.
      GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
      DestroyImmediate(go.GetComponent<Collider>());
      go.transform.position = transform.position;
      go.transform.localScale = 0.5f * Vector3.one;
   }

   public static void DebugCube(Transform transform)
   {
      GameObject obj = GameObject.CreatePrimitive(PrimitiveType.Cube);
      obj.transform.position = transform.position;
      obj.transform.rotation = transform.rotation;
      obj.transform.localScale = 0.5f * transform.localScale;
      // The cube matches the transform's pose at half its scale. Only the collider is removed, at
      // the end of the frame, and the cube itself persists.
      Destroy(obj.GetComponent<BoxCollider>(), 0);
   }

   #endregion ---=== SHOW ===---

   #region ---=== COMMON ===---
   public static float AngelUpNormalUnderGo(Vector3 pos)
   {
      // Casts 500 units down from 1 unit above pos. Returns 0 for flat ground, 90 for a vertical
      // face and -1 when nothing is hit.
      if (Physics.Raycast(pos + Vector3.up, -Vector3.up, out RaycastHit hit, 500))
      {
         return Vector3.Angle(Vector3.up, hit.normal);
      }
      return -1;
   }

   public static bool RayScreen()
   {
      // Mouse ray from the player camera that masks out only the player's own layer; debug lines
      // show either the hit or the camera's forward direction.
      if (Physics.Raycast(PlayerCamera.instance.cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, Mathf.Infinity, ~(1 << Player.instance.gameObject.layer)))
      {
         Debug.DrawLine(Player.instance.Cam.transform.position, hit.point, Color.white);
         return true;
      }
      Debug.DrawRay(Player.instance.Cam.transform.position, Player.instance.Cam.transform.forward, Color.black);
      return false;
   }

   public static void LookAway(Transform rotate, Transform from)
   {
      // Points rotate's forward along the line from from to rotate, that is, away from from.
      rotate.rotation = Quaternion.LookRotation(rotate.position - from.position);
   }
   public static void LookAway(Transform rotate, Vector3 from)
   {
      rotate.rotation = Quaternion.LookRotation(rotate.position - from);
   }

   /// <summary>
   /// Applies the layer to go and, recursively, to every descendant.
   /// </summary>
   public static void SetLayer(GameObject go, int layer)
   {
      go.layer = layer;
      foreach (Transform child in go.transform)
      {
         child.gameObject.layer = layer;
         if (0 < child.childCount)
         {
            SetLayer(child.gameObject, layer);
         }
      }
   }
   #endregion ---=== COMMON ===---

}
