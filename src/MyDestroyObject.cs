using UnityEngine;

public class MyDestroyObject : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        Destroy(gameObject, time);
    }

    /// <summary>
    /// Read only once in Start; later changes don't reschedule destruction.
    /// </summary>
    public float time = 2.5f;
}
