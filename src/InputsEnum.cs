/// <summary>
/// Names of the actions in Inputs.Actions.
/// </summary>
public enum InputsEnum
{
    Shift,
}
