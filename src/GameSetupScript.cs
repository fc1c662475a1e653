/*
 * Resets the global time scale to normal speed when this object wakes.
 */
using UnityEngine;

public class GameSetupScript : MonoBehaviour {

    void Awake() {
        Time.timeScale = 1;
    }
}
