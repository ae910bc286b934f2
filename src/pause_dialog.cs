/*
 * Pauses by setting the time scale to 0 and moving the dialog to its visible position, and resumes
 * by moving it back and restoring time. Pausing the application mid-game triggers the same pause.
 */
using UnityEngine;

public class pause_dialog : MonoBehaviour {
    public tk2dUIItem pause_btn;
    public GameObject dialog;
    public tk2dUIItem continue_btn;
    public Score score;

	// Use this for initialization
	void Start () {

        // Start and Continue share this position, so the dialog begins hidden.
        dialog.transform.position = new Vector3(41.93961f, 31.2623f, -5);
        pause_btn.OnClick += Pause;
        continue_btn.OnClick += Continue;
	}

    void Awake() {
    }

    void OnApplicationPause(bool pauseStatus) {
        if (pauseStatus) {
            if (score.IsGameEnd () == false) {
                Pause();
            }
        }
    }

    void Pause() {
        Time.timeScale = 0;
        dialog.transform.position = new Vector3(-22.62795f, 31.2623f, -5);

    }
    void Continue() {
        dialog.transform.position = new Vector3(41.93961f, 31.2623f, -5);
        Time.timeScale = 1f;
    }

	
	// Update is called once per frame
	void Update () {
	
	}
}
