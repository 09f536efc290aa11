/*
 * While shake is on and time is not paused, offsets this transform's local position from where it
 * started. The offset is noise scaled by the car's speed fraction, and each axis gets a random
 * sign every frame.
 */
using UnityEngine;

public class ShakeElement : MonoBehaviour
{
    public CarControllerBA car_controller;
    public Transform camera_transform;
    public Vector2 noise_ammount = Vector2.zero;
    public float noise_intensity = 1;
    public bool shake;
    private Vector3 start_pos = Vector3.zero;
    public Vector3 new_pos = Vector3.zero;

    private Transform _transform;

    private float aux_noise_axis_value;
    private int noise_dir;

    private void Start()
    {
        _transform = GetComponent<Transform>();
        start_pos = _transform.localPosition;
    }
    private void Update()
    {
        if (shake && Time.timeScale != 0)
        {
            Shake();
        }
    }

    private void Shake()
    {
        // Starting from start_pos each frame keeps offsets from piling up.
        new_pos = start_pos;
        float velocity_percentage = 0f;

        // Speed is truncated to a whole number before it is divided by max_speed, and the result
        // is clamped to 0..1.
        velocity_percentage = Mathf.Clamp01((int)car_controller.CurrentSpeed / car_controller.max_speed);

        noise_intensity = velocity_percentage;
        // Both axes sample the same Perlin value at the same time, so their sizes differ only by
        // noise_ammount. Random.Range(1, 101) yields 1..100, which gives each sign even odds.
        aux_noise_axis_value = velocity_percentage * noise_ammount.x * Mathf.PerlinNoise(Time.time, 0);
        noise_dir = Random.Range(1, 101);
        if (noise_dir <= 50)
        {
            aux_noise_axis_value *= -1;
        }
        new_pos.x += aux_noise_axis_value;

        aux_noise_axis_value = velocity_percentage * noise_ammount.y * Mathf.PerlinNoise(Time.time, 0);
        noise_dir = Random.Range(1, 101);
        if (noise_dir <= 50)
        {
            aux_noise_axis_value *= -1;
        }
        new_pos.y += aux_noise_axis_value;

        _transform.localPosition = new_pos;
    }

    

}
