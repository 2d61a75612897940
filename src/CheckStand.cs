/*
 * Blocks standing while anything overlaps this trigger, and an exit allows it again.
 */
using UnityEngine;

public class CheckStand : MonoBehaviour
{
    private void OnTriggerStay(Collider collider)
    {
        transform.root.GetComponent<PlayerController>().canStand = false;
    }
    private void OnTriggerExit(Collider collider)
    {
        transform.root.GetComponent<PlayerController>().canStand = true;
    }
}
