/*
 * Each frame, keeps a minimap marker over the target at RaceManager's fixed height, turned to the
 * target's yaw minus 90 degrees, and removes the marker once the target is gone.
 */
using UnityEngine;

public class MiniMapPlayer : MonoBehaviour {
    public bool follow_target;
    public GameObject target;
    private Vector3 mini_map_player_position = Vector3.zero;
    private Quaternion mini_map_player_rotation = Quaternion.identity;
    void Update () {
        if (follow_target) {
            if (target != null) {
                mini_map_player_position = new Vector3 (target.transform.position.x, Singleton<RaceManager>.Instance.mini_map_player_up, target.transform.position.z);
                transform.position = mini_map_player_position;
                transform.rotation = Quaternion.Euler (0.0f, target.transform.eulerAngles.y - 90.0f, 0.0f);
            } else {
                // This only happens while follow_target is set, so a marker that is not following
                // survives a lost target.
                Destroy (this.gameObject);
            }
        }
    }
}
