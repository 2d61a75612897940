/*
 * A goal emitter that counts as a player for isPlayer checks, ignores Death, starts disabled, and
 * raises Player.de_Finish when an object tagged Player enters its trigger.
 */
using UnityEngine;

public class Finish : EmmiterBase
{
    protected override void Awake()
    {
        base.Awake();

        pointsCount = 5;
        pointSize = 0.01f;

        lifetime = 1f;
        range = 0;
        radius = 1;
        depthError = 0.02f;
        precisionError = 0.02f;

        isPlayer = true;

        colors[0] = 0;

        Disable();
    }

    public override void Death()
    {
        return;
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            Player.de_Finish?.Invoke();
        }
    }
}
