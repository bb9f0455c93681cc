/*
 * Checks once at Start: the scrollbar stays active only while its handle size is below 1, meaning
 * the content is larger than the view. Later content changes are not rechecked.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisableScrollBar : MonoBehaviour {

    public Scrollbar scrollBar;

    void Awake() {

        if (scrollBar == null) {
            scrollBar = GetComponent<Scrollbar>();
        }

    }

	void Start () {

        CheckScrollBarVisibility();

	}

    private void CheckScrollBarVisibility() {

        scrollBar.gameObject.SetActive(scrollBar.size < 1);
    }

	
}
