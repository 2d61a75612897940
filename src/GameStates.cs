/// <summary>
/// What the game is doing: the menu, play, a pause, or a scripted sequence such as a scene change,
/// death or the finish.
/// </summary>
public enum GameStates
{
    Menu,
    Playing,
    Paused,
    Cutscene,
}
