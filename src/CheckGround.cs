/*
 * Sets the root PlayerController's isGroundedReal from this object's trigger events: true on enter
 * and stay, false on exit. When doDebug is set, each event also marks the other collider's
 * position with a short-lived sphere.
 */
using UnityEngine;

public class CheckGround : MonoBehaviour
{
    public bool doDebug = false;
    
    private void OnTriggerEnter(Collider collider)
    {
        transform.root.GetComponent<PlayerController>().isGroundedReal = true;
        
        debug(collider);
    }
    private void OnTriggerStay(Collider collider)
    {
        transform.root.GetComponent<PlayerController>().isGroundedReal = true;

        debug(collider);
    }
    private void OnTriggerExit(Collider collider)
    {
        // An exit clears the flag even while another collider still overlaps, and that collider's
        // next stay event sets it again.
        transform.root.GetComponent<PlayerController>().isGroundedReal = false;

        debug(collider);
    }
    void debug(Collider collider)
    {
        if(doDebug)
        {
            GameObject marker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            marker.transform.position = collider.transform.position;
            marker.transform.localScale = Vector3.one * 0.5f;
            // With its collider removed, the half-size marker cannot collide with or trigger
            // anything before it is destroyed one second later.
            Destroy(marker.GetComponent<Collider>());
            Destroy(marker, 1.0f);
        }
    }
}
