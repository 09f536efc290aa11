/*
 * Turns a car model about its local z axis. While can_rotate is set, it spins slowly each frame.
 * Holding the mouse on it switches to drag rotation, unless the exit, gas shop or options panel is
 * open.
 */
using UnityEngine;
using System.Collections;

public class ProfileCarRotation : MonoBehaviour {

    /// <summary>
    /// The auto speed is degrees per second. The manual speed is a fixed angle per frame of
    /// horizontal mouse motion.
    /// </summary>
    public float auto_rotation_speed = 0.3f, manual_rotation_speed = 0.5f;

    public bool can_rotate;

    bool free_rotation = true;
    Transform _transform;
    float _last_mouse_position, _current_mouse_position;

    void Start() {
        _transform = transform;
    }

    void Update() {

        if (can_rotate)
        {
            if (free_rotation)
                _transform.Rotate(Vector3.forward, auto_rotation_speed * Time.deltaTime);
        }
    }

    void OnMouseDown()
    {
        if (!UIManager.instance.exit_ui.activeSelf && !UIManager.instance.gas_shop_ui.activeSelf && !UIManager.instance.options_ui.activeSelf)
        {
            if (can_rotate)
            {
                free_rotation = false;
                _last_mouse_position = Input.mousePosition.x;
                StartCoroutine("ManualRotationCoroutine");
            }
        }
    }

    void OnMouseUp()
    {
        // Releasing resumes the auto spin. Stopping by name matches the string the coroutine was
        // started with.
        free_rotation = true;
        _last_mouse_position = 0;
        StopCoroutine("ManualRotationCoroutine");
    }

    IEnumerator ManualRotationCoroutine()
    {
        
        while (true)
        {
            _current_mouse_position = Input.mousePosition.x;
            // Only the direction of motion counts, not its distance: any rightward move in a frame
            // turns by -manual_rotation_speed, e.g. -0.5°.
            if (_current_mouse_position > _last_mouse_position)
            {
                _transform.Rotate(Vector3.forward, -manual_rotation_speed);
                _last_mouse_position = _current_mouse_position;
            }
            else if (_current_mouse_position < _last_mouse_position)
            {
                _transform.Rotate(Vector3.forward, manual_rotation_speed);
                _last_mouse_position = _current_mouse_position;
            }

            // Yielding waits one frame before sampling the mouse again.
            yield return true;
        }

    }
}
