/*
 * Builds an IntelligentBehavior on this transform, runs its movement every physics step while the
 * Rigidbody is not kinematic, and calls its ray drawing every half second.
 */
using UnityEngine;

public class CarAIController : MonoBehaviour
{
    IntelligentBehavior intellBehavior;

    void Start()
    {
        //Inicializar la inteligencia artificial 
        intellBehavior = new IntelligentBehavior(transform);
        InvokeRepeating("StartDrawwingRays", 0.0f, 0.5f);
    }

    void FixedUpdate()
    {
        if (!GetComponent<Rigidbody>().isKinematic)
        {
            intellBehavior.MovementBehaviorCar(); 
        }
        
    }

    void StartDrawwingRays()
    {
        intellBehavior.carControl.DrawingRays();
    }
}
