/*
 * Runs in edit mode as well as play mode and snaps the camera to the chosen view on every Update.
 * For BACK_VIEW or FRONT_VIEW it copies that view's start_pos local position and aims at its
 * look_pos; any other view type leaves the camera where it is.
 */
using UnityEngine;

/// <summary>
/// Camera controller on edit mode
/// </summary>
[ExecuteInEditMode]
public class CameraEdit : MonoBehaviour {
    public ViewType camera_view_type;
    public CameraViewData front_view;
    public CameraViewData back_view;

    void Update() {
        switch (camera_view_type) {

            case ViewType.BACK_VIEW:
                UpdateCameraView();
                break;

            case ViewType.FRONT_VIEW:
                UpdateCameraView();
                break;

            default:
                break;


        }
    }

    void UpdateCameraView() {
        if (camera_view_type == ViewType.BACK_VIEW) {
            transform.localPosition = back_view.start_pos.localPosition;
            transform.LookAt(back_view.look_pos);
        } else if (camera_view_type == ViewType.FRONT_VIEW) {
            transform.localPosition = front_view.start_pos.localPosition;
            transform.LookAt(front_view.look_pos);
        }
    }   

}
