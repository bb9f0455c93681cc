/*
 * Shows a progress dialog fed by a static list shared by all instances. Callers add or replace
 * entries by name through SetParams. Each frame, Update removes entries marked hide, and when the
 * list has changed, UpdateSize turns on one pooled bar per entry and turns off the rest. Once the
 * list is empty, Disabled is set and LateUpdate deactivates the object. UpdateProgress and
 * UpdateTitle write only to the first bar.
 */
using System.Collections.Generic;
using QuateVia;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ProgressBarUI : MonoBehaviour
{
	public TextMeshProUGUI title;
	public TextMeshProUGUI text;
	public Slider slider;
}

public class ProgressDialogUI : MonoBehaviour
{
	private bool updateSize = false;

    /// <summary>
    /// Being static, every dialog instance sees the same entries; the methods that change it do so
    /// under a lock on the list.
    /// </summary>
    private static volatile List<ProgressParams> progressItems = new List<ProgressParams>();
    public bool Disabled { get; set; }



    [SerializeField]
    private List<ProgressBarUI> bars = new List<ProgressBarUI>();

    public GameObject progressBarPrefab;
	public Button stopButton;
	
	void LateUpdate()
	{
		if (Disabled)
		{
			gameObject.SetActive(false);
		}
	}
	
	// Poll list and update progress bars
	void Update()
	{
		lock (progressItems)
		{
			// Runs backwards because HideBar removes the current entry, and removing from the end
			// side leaves the lower indexes still to visit unchanged.
			for (int i = progressItems.Count - 1; i >= 0; i--)
			{
				ProgressParams progressItem = progressItems[i];
				
				if (progressItem.hide)
				{
					HideBar(progressItem);
				} else {
				}
			}
		}
		
		// Can't remove GO while iterating, hence this is needed too.
		if (updateSize)
		{
			UpdateSize();
		}
	}
	
	void UpdateSize()
	{
		// With 2 entries and 3 bars, bars 0 and 1 are turned on and bar 2 is turned off.
		for (int i = 0; i < progressItems.Count && i < bars.Count; i++)
		{
			bars[i].gameObject.SetActive(true);
		}
		
		if (bars.Count > progressItems.Count)
		{
			for (int i = progressItems.Count; i < bars.Count; i++)
			{
				bars[i].gameObject.SetActive(false);
			}
		}
		
		if (progressItems.Count > bars.Count)
		{
		}
	}
	
	void HideBar(ProgressParams progressParams)
	{
		lock (progressItems)
		{
			progressItems.Remove(progressParams);
			
			// Disabled makes LateUpdate deactivate the whole dialog on the same frame.
			if (progressItems.Count <= 0)
			{
				Disabled = true;
			}
			updateSize = true;
		}
	}
	
	public void HideAll()
	{
		lock (progressItems)
		{
			progressItems.Clear();
		}
		
		Disabled = true;
	}
	
	public void SetParams(ProgressParams progressParams)
	{
		lock (progressItems)
		{
			for (int i = 0; i < progressItems.Count; i++)
			{
				ProgressParams item = progressItems[i];
				// The name is the key: a matching entry is replaced in place even when hide is
				// set, so the next Update removes it.
				if (item.name == progressParams.name)
				{
					progressItems[i] = progressParams;	
					// exit function, no need to iterate further!
					return;
				}
			}
			
			// An entry with an unknown name that is already marked hide is never added.
			if (!progressParams.hide)
			{
				progressItems.Add(progressParams);
                updateSize = true;
			} else {
				// No use in updating if we don't show params and don't know
				// about progress object yet... go away!
			}
		}
	}
	
	public void UpdateProgress(ProgressUpdate update)
	{
		ProgressBarUI ui = bars[0];
		ui.text.text = update.message;
		ui.slider.value = update.progress;
		// Progress of 1 or more disables the stop button.
		if (update.progress >= 1f) {
            stopButton.interactable = false;
		}
	}

    public void UpdateTitle(string newTitle)
    {
        ProgressBarUI ui = bars[0];
        ui.title.text = newTitle;
    }
}
