/*
 * Casts a cone of rays from the emitter each fixed step while it is active and turns each hit into
 * a short-lived particle, whose colour id comes from the hit object's layer. Particles age out in
 * FixedUpdate. Every frame, Update groups the live particles by colour id and draws them as
 * camera-facing quads with instanced draw calls. The global pause and resume events switch
 * emission and audio off and back on. Death passes the particles to a new, inactive emitter so the
 * points linger after this object is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class EmmiterBase : MonoBehaviour
{

    [HideInInspector] public AudioSource as_emmiter;
    [Header("LidarBase")]
    public Transform emmiter;
    public float range;
    
    public bool isPlayer;
    public LayerMask lm_emmiterHit;

    public int pointsCount = 5;
    public float pointSize = 0.01f;
    public float lifetime = 1.5f;

    public float radius = 1f;
    public float depthError = 0.05f;

    public float precisionError = 0.05f;
    public float triggerPower = 1f;

    public float _shareDelay = 1f;
    [Header("Debug")]
    public bool isActive;
    public float shareDelay;

    public Mesh quadMesh;
    /// <summary>
    /// Maps a hit object's layer to a colour id, and layers not in the map use the id stored under
    /// key 0, so that entry must stay. Id n draws with the material named "particle" + n.
    /// </summary>
    public Dictionary<int, int> colors = new Dictionary<int, int>()
    {
        { 0, 0 },
        { 10, 2 },
    };
    public List<ParticleData> particles = new List<ParticleData>();
    private const int batchSize = 1023;
    private Matrix4x4[] matrixBuffer = new Matrix4x4[batchSize]; // Max per instanced draw call
    /// <summary>
    /// Rebuilt every frame in Update, mapping each colour id to the transforms of the particles
    /// drawn with it.
    /// </summary>
    private Dictionary<int, List<Matrix4x4>> materialBatches;

    /// <summary>
    /// Holds whether the emitter was active when the pause event fired, so Resume re-enables only
    /// emitters that were running.
    /// </summary>
    public bool pauseActive = false;

    protected virtual void OnEnable()
    {
        StatsMain.de_Pause += Pause;
        StatsMain.de_Resume += Resume;
    }
    protected virtual void OnDisable()
    {
        StatsMain.de_Pause -= Pause;
        StatsMain.de_Resume -= Resume;
    }

    public virtual void Enable()
    {
        isActive = true;
        as_emmiter?.UnPause();
    }
    public virtual void Disable()
    {
        isActive = false;
        as_emmiter?.Pause();
    }

    protected virtual void Awake()
    {
        // When emmiter has no AudioSource, as_emmiter stays null, and the ?. calls in Enable,
        // Disable, Pause and Resume then do nothing.
        emmiter?.TryGetComponent(out as_emmiter);

        quadMesh = global.CreateQuadMesh();
    }

    Camera cam;
    protected virtual void Start()
    {
        if (cam == null) cam = Camera.main;
    }

    protected virtual void Update()
    {
        // Drawing happens in Menu, Playing and Paused, so points stay visible while paused. Any
        // other state draws nothing.
        switch (Stats.instance.gameState)
        {
            case GameStates.Menu:
            case GameStates.Playing:
            case GameStates.Paused:
                {
                    int layer = 7;

                    // Group all particles by colorId
                    materialBatches = new Dictionary<int, List<Matrix4x4>>();

                    for (int i = 0; i < particles.Count; i++)
                    {
                        var p = particles[i];

                        // All quads share one rotation facing along the player camera's forward,
                        // with the main camera as the fallback when no PlayerCamera exists.
                        Quaternion rot = Quaternion.LookRotation(
                            PlayerCamera.instance != null
                            ? PlayerCamera.instance.transform.forward
                            : cam.transform.forward);

                        Matrix4x4 matrix = Matrix4x4.TRS(p.position, rot, Vector3.one * pointSize);

                        if (!materialBatches.ContainsKey(p.colorId))
                            materialBatches[p.colorId] = new List<Matrix4x4>();

                        materialBatches[p.colorId].Add(matrix);
                    }

                    // Draw each color group separately
                    foreach (var kvp in materialBatches)
                    {
                        int colorId = kvp.Key;
                        var matrices = kvp.Value;

                        Material material = global.GetMaterial("particle" + colorId);

                        // Draw in batches of 1023
                        for (int i = 0; i < matrices.Count; i += batchSize)
                        {
                            // With 2500 matrices this draws 1023, 1023 and then 454 instances.
                            // matrixBuffer is reused, and stale entries past batch are ignored
                            // because the count argument limits the draw.
                            int batch = Mathf.Min(batchSize, matrices.Count - i);
                            matrices.CopyTo(i, matrixBuffer, 0, batch);
                            Graphics.DrawMeshInstanced(quadMesh, 0, material, matrixBuffer, batch, null, UnityEngine.Rendering.ShadowCastingMode.Off, false, layer);
                        }
                    }
                    break;
                }
        }
    }

    protected virtual void FixedUpdate()
    {
        // Emission and ageing run only in Menu and Playing, so in Paused the particles freeze but
        // Update keeps drawing them.
        switch (Stats.instance.gameState)
        {
            case GameStates.Menu:
            case GameStates.Playing:
                {
                    shareDelay = Math.Clamp(shareDelay - Time.fixedDeltaTime, 0, _shareDelay);

                    if (isActive)
                    {
                        // The rays reach a fixed 100 units, and range only shapes the cone in
                        // GenerateDirections.
                        Raycasts(pointsCount, 100f);
                    }

                    // Iterating from the end lets RemoveAt drop an expired point without skipping
                    // the one after it.
                    for (int i = particles.Count - 1; i >= 0; i--)
                    {
                        var p = particles[i];
                        p.lifetime -= Time.fixedDeltaTime;
                        if (p.lifetime <= 0)
                            particles.RemoveAt(i);
                        else
                            particles[i] = p;
                    }
                    break;
                }
        }
    }

    void Raycasts(int count, float maxDistance)
    {
        var dirs = GenerateDirections(count);
        foreach (var dir in dirs)
        {
            // Trigger colliders are ignored, so only solid colliders on lm_emmiterHit produce
            // points.
            if (Physics.Raycast(emmiter.position, dir, out RaycastHit hit, maxDistance, lm_emmiterHit, QueryTriggerInteraction.Ignore))
            {
                int colorId;
                int layer = hit.collider.gameObject.layer;
                if (colors.ContainsKey(layer))
                    colorId = colors[layer];
                else
                    colorId = colors[0];

                // The noise scale grows with the square root of 1 + distance and is doubled for
                // colour id 2. A hit 8 units away gives 3, or 6 for id 2. That scale multiplies
                // global.Precision(depthError) along the ray plus a random offset within
                // precisionError.
                var particle = new ParticleData
                {
                    position = hit.point + ((colorId == 2)?2f:1f) * (MathF.Sqrt(1f + Vector3.Distance(emmiter.position, hit.point))) * (global.Precision(depthError) * dir + precisionError * UnityEngine.Random.insideUnitSphere),
                    lifetime = lifetime,
                    colorId = colorId
                };
                particles.Add(particle);
                Debug.DrawLine(emmiter.position, particle.position, new Color(0.5f, 1, 1, 0.1f), 0.2f);
            }
        }
    }

    List<Vector3> GenerateDirections(int count)
    {
        var dirs = new List<Vector3>();
        for (int i = 0; i < count; i++)
        {
            // Adding radius times a random point in the unit sphere to range times forward keeps
            // each direction within asin(radius/range) of forward. Range 10 and radius 1 give
            // about 5.7 degrees, and with range 0 the directions point anywhere.
            dirs.Add((range * emmiter.transform.forward + radius * UnityEngine.Random.insideUnitSphere).normalized);
        }
        return dirs;
    }

    /// <summary>
    /// Checks the collider's own object first, then its parent and then its grandparent, returning
    /// the first EmmiterBase found. An emitter higher up returns null.
    /// </summary>
    public static EmmiterBase getEmmiter(Collider col)
    {
        EmmiterBase emmBase;

        if (col.TryGetComponent<EmmiterBase>(out emmBase)) return emmBase;
        if (col.transform.parent == null) return null;
        if (col.transform.parent.TryGetComponent<EmmiterBase>(out emmBase)) return emmBase;
        if (col.transform.parent.parent == null) return null;
        if (col.transform.parent.parent.TryGetComponent<EmmiterBase>(out emmBase)) return emmBase;

        return null;
    }

    public virtual void Death()
    {
        GameObject particlesGo = new GameObject();
        EmmiterBase particlesBase = particlesGo.AddComponent<EmmiterBase>();
        // The list is shared, not copied, so the new emitter ages and draws exactly these points
        // until it is destroyed lifetime seconds later. It is not active, so it casts no rays.
        particlesBase.particles = particles;
        particlesBase.pointSize = pointSize;
        particlesBase.colors = colors;
        Destroy(particlesGo, lifetime);

        Destroy(gameObject);
    }
    
    protected virtual void Pause()
    {
        // The active state is captured before Disable clears isActive, and inactive emitters are
        // left untouched.
        pauseActive = isActive;
        if (pauseActive)
        {
            Disable();

            as_emmiter?.Pause();
        }
    }
    protected virtual void Resume()
    {
        if (pauseActive)
        {
            Enable();
            
            as_emmiter?.UnPause();
        }
    }
}
