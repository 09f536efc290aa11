/*
 * Moves a support slot along two animation curves: value, from 0 to 1, picks x from xAxis and z
 * from zAxis, while y is kept. Fire slides value toward finalValue and then calls the stored
 * item's Fire once, AdjustPosition slides it toward a new resting value when not firing, and
 * ResetTarget snaps it straight there. ExecuteInEditMode makes Update run in the editor too, so
 * editing value or the curves moves the slot there.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ItemTarget : MonoBehaviour
{
    public AnimationCurve xAxis;
    public AnimationCurve zAxis;

    [Range(0, 1f)]
    public float finalValue = .8f;
    [Range(0, 1f)]
    [SerializeField]
    private float value;

    public bool fire;
    private float fireSpeed;

    private float adjustSpeed;
    private float initialValue;
    private bool adjustPosition;

    private Item item;

    private void Update()
    {
        if (fire)
        {
            adjustPosition = false;

            value = Mathf.MoveTowards(value, finalValue, fireSpeed * Time.deltaTime);
            transform.localPosition = new Vector3(xAxis.Evaluate(value), transform.localPosition.y, zAxis.Evaluate(value));

            // MoveTowards returns finalValue exactly once it is within one step, so the equality
            // holds. Example: with fireSpeed 2, starting from 0 it reaches 0.8 after 0.4 s.
            if (value == finalValue && item != null)
            {
                item.Fire();
                item = null;
                fire = false;
            }
        }

        if (adjustPosition && !fire)
        {
            value = Mathf.MoveTowards(value, initialValue, adjustSpeed * Time.deltaTime);
            transform.localPosition = new Vector3(xAxis.Evaluate(value), transform.localPosition.y, zAxis.Evaluate(value));

            // adjustPosition is cleared only while an item is held; otherwise the target keeps
            // being held at initialValue.
            if (value == initialValue && item != null)
            {
                adjustPosition = false;
            }
        }
    }

    public void AdjustPosition(float pos, float adjustSpeed)
    {
        initialValue = pos;

        this.adjustSpeed = adjustSpeed;
        adjustPosition = true;
    }

    public void ResetTarget(float value)
    {
        this.value = value;
        this.initialValue = value;

        transform.localPosition = new Vector3(xAxis.Evaluate(value), transform.localPosition.y, zAxis.Evaluate(value));
    }

    public void Fire(Item item, float speed)
    {
        this.item = item;
        fire = true;
        fireSpeed = speed;
    }
}
