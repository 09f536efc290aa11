/*
 * Each frame, checks whether `other` lies behind this object, measured against the direction from
 * startPoint to endPoint, and logs a message when it does. It also draws debug rays for that
 * direction and for the vectors linking this object and `other` to endPoint.
 */
using UnityEngine;

public class behindMe : MonoBehaviour
{
    public Transform other;
    public Transform startPoint;
    public Transform endPoint;
    public float longRay = 1000;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (other)
        {
            Vector3 ray = endPoint.position - startPoint.position;
            Vector3 end2me = endPoint.position - transform.position;
            Vector3 end2other = endPoint.position - other.position;

            Vector3 dirRay = (endPoint.position - startPoint.position).normalized;
            Vector3 me2other = other.position - transform.position;

            // A negative dot product means `other` is more than 90 degrees away from the ray
            // direction as seen from here; with dirRay (1,0,0) and me2other (-2,1,0) the dot is
            // -2, so it prints.
            if (Vector3.Dot(dirRay, me2other) < 0)
            {
                print("The other transform is behind me!");
            }

            // Rotating a vector about an axis parallel to itself leaves it unchanged, so each ray
            // is drawn along its own vector for one frame in the Scene view.
            Debug.DrawRay(
                    new Vector3(startPoint.position.x, startPoint.position.y, startPoint.position.z),
                    Quaternion.AngleAxis(-20, ray) * ray,
                    Color.cyan);

            Debug.DrawRay(
                    new Vector3(transform.position.x, transform.position.y, transform.position.z),
                    Quaternion.AngleAxis(-20, me2other) * me2other,
                    Color.blue);

            Debug.DrawRay(
                new Vector3(transform.position.x, transform.position.y, transform.position.z),
                Quaternion.AngleAxis(-20, end2me) * end2me,
                Color.yellow);

            Debug.DrawRay(
                new Vector3(other.position.x, other.position.y, other.position.z),
                Quaternion.AngleAxis(-20, end2other) * end2other,
                Color.yellow);
        }
    }
}
