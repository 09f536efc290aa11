/*
 * Spins a pickup box around its vertical axis in a randomly chosen direction and plays a hide
 * animation when a collider enters its trigger. Showing it again is scheduled separately through
 * InvokeShowBox, which fires the Show trigger after hidding_time seconds.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;

public class ItemBox : MonoBehaviour
{
	#region Members

	public bool can_rotate = true;
	public float rotation_speed = 10.0f;

    public int hidding_time = 3;

    public Animator animator;

    #endregion

    #region Monobehaviour

    private void Start ()
	{
        animator = GetComponent<Animator>();

        RandomizeRotationDir ();
	}

    private void Update ()
	{
		RotateItemBox ();
	}

	private void OnTriggerEnter (Collider car_collider)
	{
		Item item_controller = car_collider.GetComponent<Item>();
		// Colliders carrying an Item hide the box only when collidesWithBoxes is set; colliders
		// without an Item always hide it.
		if (item_controller && !item_controller.collidesWithBoxes)
			return;

       

		HideBox ();
    }
    #endregion

    #region Auxiliar

    

    private void RandomizeRotationDir ()
	{
		// Range(0, 100) yields 0 to 99, so values 0 to 49 flip the sign, giving an even chance of
		// spinning either way.
		if (UnityEngine.Random.Range (0, 100) < 50)
			rotation_speed *= -1;
	}

	private void RotateItemBox ()
	{
		if (can_rotate) {
			this.transform.Rotate (0, rotation_speed * Time.deltaTime, 0);
		}
	}

	public void InvokeShowBox ()
	{
        // The IsInvoking check keeps repeated calls from queuing a second ShowBox while one is
        // still pending.
        if (!IsInvoking("ShowBox"))
            Invoke("ShowBox", (float)hidding_time);
    }

	private void ShowBox ()
	{
        animator.SetTrigger("Show");
    }

	private void HideBox ()
	{
        animator.SetTrigger("Hide");
    }

	#endregion

}
