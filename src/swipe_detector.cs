/*
 * Turns a press and release of Fire1 into swipe messages to its object's scripts. The axis that
 * moved further picks the direction, a move under min_distance on that axis sends none, and
 * OnSwipeComplete follows every release.
 */
using UnityEngine;

public class swipe_detector : MonoBehaviour {

    public float min_distance = 3.0f;
    Vector3 down_position;

    void Update() {
        if (Input.GetButtonDown("Fire1")) {
            down_position = Input.mousePosition;
        }
        if (Input.GetButtonUp("Fire1")) {
            float dx = Input.mousePosition.x - down_position.x;
            float dy = Input.mousePosition.y - down_position.y;
            // Ties go to the horizontal axis: dx 4 with dy -4 sends OnSwipeRight.
            if (Mathf.Abs(dx) >= Mathf.Abs(dy)) {
                if (Mathf.Abs(dx) >= min_distance) {
                    SendMessage(dx > 0 ? "OnSwipeRight" : "OnSwipeLeft");
                }
            } else if (Mathf.Abs(dy) >= min_distance) {
                SendMessage(dy > 0 ? "OnSwipeUp" : "OnSwipeDown");
            }
            SendMessage("OnSwipeComplete");
        }
    }
}
