/*
 * Boost pad that scrolls its indicator texture over time and, when a Player-tagged collider
 * enters, pushes the car forward with an instant impulse.
 */
using UnityEngine;

public class Impulse : MonoBehaviour
{
    [SerializeField]
    private float impulse;
    [SerializeField]
    private Renderer indicator;
    [SerializeField]
    private float indicatorSpeed;

	private void Update()
	{
        float offset = Time.time * indicatorSpeed;
        indicator.material.SetTextureOffset("_MainTex", new Vector2(offset, 0));
	}

	private void OnTriggerEnter(Collider other)
    {
        if(other.tag == "Player")
        {
            // The Player collider sits two levels under the car root, which holds the Rigidbody
            // and the forward direction.
            Rigidbody carRigidbody = other.transform.parent.parent.GetComponent<Rigidbody>();
            if (carRigidbody)
            {
                carRigidbody.AddForce(other.transform.parent.parent.forward * impulse, ForceMode.Impulse);   
            }
        }   
    }
}
