/*
 * Reveals level stars. GiveStars shows max star slots and resets their dissolve and rotation.
 * After half a second it starts dissolving the unearned stars over 3 seconds, then plays each
 * earned star's animation, with a sound of rising pitch every half second.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class StarsAnim : MonoBehaviour {

    [SerializeField]
    private GameObject[] stars;
    [SerializeField]
    private AudioSource audioSource;

    public IEnumerator GiveStars(int count, int max)
    {
        for (int i = 0; i < stars.Length; i++)
        {
            // Slots at index max or above are hidden; the loops below expect max to be no larger
            // than the stars array.
            stars[i].transform.parent.gameObject.SetActive(i < max);
        }
        for (int i = 0; i < max; i++)
        {
            Dissolve d = stars[i].GetComponent<Dissolve>();
            d.Reset();
            stars[i].transform.rotation = Quaternion.identity;
        }


        WaitForSeconds wait = new WaitForSeconds(0.5f);
        yield return wait;
        for (int i = count; i < max; i++)
        {
            Dissolve d = stars[i].GetComponent<Dissolve>();
            d.time = 3;
            d.dissolving = true;
        }
        for (int i = 0; i < count && i < max; i++)
        {
            stars[i].GetComponentInParent<Animation>().Play();
            yield return wait;
            // Pitch rises by 0.1 per star: 1.0, 1.1 and 1.2 for three stars.
            audioSource.pitch = 1 + i * 0.1f;
            audioSource.Play();
        }
    }
}
