using UnityEngine;

/// <summary>
/// One point left by an emitter ray: where it hit, how long it still shows, and its colour id.
/// </summary>
public struct ParticleData
{
    public Vector3 position;
    public float lifetime;
    public int colorId;
}
