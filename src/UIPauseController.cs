/*
 * Pause-menu layer: closing it with Escape or the Resume button broadcasts de_Resume, and the
 * button is ignored during the input cooldown.
 */
using UnityEngine;

public class UIPauseController : UILayer
{
    public static UIPauseController instance;
    [SerializeField]
    protected UISettingsController settings_P;

    public override void Navigate()
    {
        base.Navigate();
        StatsMain.de_Resume?.Invoke();
    }

    public void Resume()
    {
        if (UILayer.instance.ignorInput == 0)
        {
            StatsMain.de_Resume?.Invoke();
        }
    }
}
