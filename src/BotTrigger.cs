/*
 * Sits on a child of a Bot and mirrors whether a player-flagged emitter is inside its trigger into
 * the parent's dangerLock, which Bot.States needs, together with sight, to enter Danger.
 */
using UnityEngine;

public class BotTrigger : MonoBehaviour
{
    Bot bot;
    private void Awake()
    {
        bot = transform.parent.GetComponent<Bot>();
    }

    private void OnTriggerStay(Collider collider)
    {
        if (colliderIsPlayer(collider) == false) { return; }
        bot.dangerLock = true;
    }
    private void OnTriggerExit(Collider collider)
    {
        if (colliderIsPlayer(collider) == false) { return; }
        bot.dangerLock = false;
    }

    public static bool colliderIsPlayer(Collider collider)
    {
        EmmiterBase target = EmmiterBase.getEmmiter(collider);
        if (target == null) { return false; }
        if (target.isPlayer == false) { return false; }
        return true;
    }
}
