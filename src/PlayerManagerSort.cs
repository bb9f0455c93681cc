/*
 * A sort header button. Clicked moves sortValue from 0 to defaultSortDirection, flips its sign on
 * each later click, and passes the value with the button's label to PlayerManager.Sort.
 * SetSortValue shows the up arrow for 1, the down arrow for -1 and neither for 0.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayerManagerSort : MonoBehaviour
{
	public SortField sortField;
	public int defaultSortDirection = 1;

	public PlayerManager manager;

	public Image up;
	public Image down;

	public int sortValue;

	public TMP_Text buttonText;

	// Use this for initialization
	void Start ()
	{
		SetSortValue(0);
	}

	public void SetSortValue(int value)
	{
		sortValue = value;

		// Any value other than 0, 1 or -1 leaves both arrows as they were.
		if (sortValue == 0)
		{
			up.gameObject.SetActive(false);
			down.gameObject.SetActive(false);
		}
		else if (sortValue == 1)
		{
			up.gameObject.SetActive(true);
			down.gameObject.SetActive(false);
		}
		else if (sortValue == -1)
		{
			up.gameObject.SetActive(false);
			down.gameObject.SetActive(true);
		}
	}

	public void Clicked()
	{
		if (sortValue == 0)
		{
			sortValue = defaultSortDirection;
		}
		else
		{
			sortValue = -sortValue;
		}

		manager.Sort(this, sortValue, buttonText.text);
	}

	public enum SortField
	{
		None = -1,
        PlayerName=0, 
        PlayTime, 
        CreationDate,
        LastPlayedDate,
	}
}
