/// <summary>
/// A creature's mode; na means no target state was chosen this frame.
/// </summary>
public enum BotState
{
    na,
    Idle,
    Walk,
    Warn,
    Danger,
}
