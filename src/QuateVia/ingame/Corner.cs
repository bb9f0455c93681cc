using UnityEngine;

namespace QuateVia.ingame {
    /// <summary>
    /// This class detects collisions between the car and the corners and notifies the 
    /// car game controller.
    /// </summary>
    public class Corner : MonoBehaviour {
        private CarGame controller;

        private void Start() {
            // Find matches by exact name; with no such active object, GetComponent throws.
            GameObject o = GameObject.Find("CarGameController");
            controller = o.GetComponent<CarGame>();
        }

        private void OnTriggerEnter(Collider other) {
            // Only the collider named exactly "Car" counts; all others are ignored.
            if (other.name != "Car") return;
            controller.ArrivedAtCorner();
        }
    }
}
