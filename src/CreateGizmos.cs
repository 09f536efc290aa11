/*
 * Draws a sphere gizmo of radiusGizmo at this object's position: blue at all times, red while the
 * object is selected.
 */
using UnityEngine;

public class CreateGizmos : MonoBehaviour
{
    public float radiusGizmo = 0.5f;

    void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        
        Gizmos.DrawSphere(this.transform.position, radiusGizmo);
    }


    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;

        Gizmos.DrawSphere(this.transform.position, radiusGizmo);
    }
}
