using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keyboard and mouse read as the scripts use them: movement, mouse motion and named actions.
/// </summary>
public class Inputs
{
    /// <summary>
    /// x from A/D, y from W/S, each -1, 0 or 1.
    /// </summary>
    public static Vector2 WASD => new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
    /// <summary>
    /// The mouse's motion this frame.
    /// </summary>
    public static Vector2 Mouse => new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
    public static Dictionary<string, Action> Actions = new Dictionary<string, Action>();

    public static void InitSettings()
    {
        Actions[InputsEnum.Shift.ToString()] = new Action(KeyCode.LeftShift);
    }

    public class Action
    {
        public KeyCode key;
        public bool pressed => Input.GetKey(key);

        public Action(KeyCode key)
        {
            this.key = key;
        }
    }
}
