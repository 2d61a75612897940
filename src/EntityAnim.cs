/// <summary>
/// Animation states by name; the name is the animator state that is cross-faded to.
/// </summary>
public enum EntityAnim
{
    Idle,
    Walk,
    Act0,
    Act1,
}
