/// <summary>
/// Footstep clip in use; na is silence, the default of a new player.
/// </summary>
public enum WalkSound
{
    na,
    Walk,
    Run,
}
