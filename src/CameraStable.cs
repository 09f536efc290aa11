/*
 * Each frame, copies only the car's yaw onto this object, zeroing pitch and roll.
 */
using UnityEngine;

public class CameraStable : MonoBehaviour {
    public GameObject Car;


    public float CarX, CarY, CarZ;

    void Update()
    {
        CarY = Car.transform.eulerAngles.y;
        transform.eulerAngles = new Vector3(0f, CarY, 0f);
    }
}
