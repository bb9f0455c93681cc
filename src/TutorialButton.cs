using UnityEngine;
using QuateVia;
using QuateVia.game;
using QuateVia.player;
using UnityEngine.UI;
using System;

/// <summary>
/// Handles locking a tutorial portion behind a click.
/// </summary>
[DisallowMultipleComponent]
public class TutorialButton : MonoBehaviour
{
#region fields & properties & events

	///<summary>
	/// Used to determine which delegate in <see cref="SetIsClickableMethod"/> the tutorial should use.
	///</summary>
	private delegate bool ClickableDelegate();

	/// <summary>
	/// Delegate that determines if this object is clickable.
	/// </summary>
	private ClickableDelegate isClickableMethod;

	/// <summary>
	/// <see cref="TutorialKey(int)"/> given to this button.
	/// </summary>
	[SerializeField]
	private TutorialKey key;

	/// <summary>
	/// <see cref="TutorialKey(int)"/> needed for this button to become clickable.
	/// </summary>
	[SerializeField]
	private TutorialKey prereqKey;

	/// <summary>
	/// <see cref="GameObject[]"/> to instantiate after the last step of the instruction.
	/// </summary>
	[SerializeField]
	private GameObject[] tutorialObjectPrefabs;

	/// <summary>
	/// Instances of <see cref="tutorialObjectPrefabs"/>.
	/// </summary>
	private GameObject[] tutorialObjectInstances;

	/// <summary>
	/// Prevents the tutorial from being deleted and is still clickable because the button still has not received its prereq.
	/// </summary>
	private bool locked = false;

	/// <summary>
	/// Reference to the player's progress.
	/// </summary>
	private PlayerProgress progress;

	/// <summary>
	/// Whether or not the tutorial objects related to this instruction is active.
	/// </summary>
	private bool tutorialObjectsActive;
#endregion

#region Monobehaviours

	private void OnEnable()
	{
		progress = PlayerHandler.CurrentPlayer.progress;

		//immediately remove this pointless tutorial
		if (progress.ListContains(ProgressID.playerTutorial, key))
		{
			// Removes only this component, and the GameObject stays. Destroy takes effect at the
			// end of the frame, so the return skips the setup below.
			Destroy(this);
			return;
		}

		// Recomputed on every enable, because the prereq may have been earned while this was
		// disabled.
		locked = false;

		//if there was a prereq, the tutorial button is locked
		if (prereqKey != TutorialKey.None && !progress.ListContains(ProgressID.playerTutorial, prereqKey))
		{
			locked = true;
		}

		// Resolved once and kept across disable and enable cycles.
		if (isClickableMethod == null)
		{
			SetIsClickableMethod();
		}

		// Run here so the objects are correct before the first Update.
		DetermineTutorialObjectsActive();
	}

	private void Start()
	{
		if (prereqKey != TutorialKey.None)
		{
			// Only a prereq can change the locked state, so buttons without one never subscribe.
			progress.ProgressChangeEvent += ProgressChanged;
		}
	}
	
	private void ProgressChanged(DataChangeImportance importance)
	{
		// Recomputed on any progress change, whatever its importance.
		locked = !progress.ListContains(ProgressID.playerTutorial, prereqKey);

		//only stop listening to event if the tutorial unlocked
		if (!locked)
		{
			progress.ProgressChangeEvent -= ProgressChanged;
		}
	}

	private void OnDestroy()
	{
		// 2 conditions for Tutorial destruction but GameObject persisting
		// if you leave while between tutorials
		// if you restart game after tutorial but doesn't receive tutorial for lack of Internet
		if (prereqKey != TutorialKey.None && !Game.Exited && progress != null)
		{
			progress.ProgressChangeEvent -= ProgressChanged;
		}
	}
#endregion

#region private methods

	/// <summary>
	/// Determines whether or not <see cref="tutorialObjectInstances"/> should be activated or deactivated and toggles it.
	/// </summary>
    private void DetermineTutorialObjectsActive()
    {
		bool isActive = isClickableMethod() && !locked;
        
		// Acts only on a state change, so listeners are added or removed once per transition
		// rather than every frame.
		if (tutorialObjectsActive == isActive)
			return;

	    tutorialObjectsActive = isActive;
	    if (tutorialObjectsActive)
	    {
		    AddClickListener();
	    }
	    else
	    {
		    RemoveClickListener();
	    }

        // Instances are created on the first activation and reused after that.
        if (tutorialObjectsActive && tutorialObjectInstances == null)
		{
			tutorialObjectInstances = new GameObject[tutorialObjectPrefabs.Length];
			for (int i = 0; i < tutorialObjectPrefabs.Length; i++)
			{
                tutorialObjectInstances[i] = Instantiate(tutorialObjectPrefabs[i]);
				// Passing false keeps the prefab's local layout relative to this transform.
				tutorialObjectInstances[i].transform.SetParent(transform, false);
            }
        }

		if (tutorialObjectInstances != null)
		{
            foreach (GameObject txo in tutorialObjectInstances)
			    txo.SetActive(tutorialObjectsActive);
         }
	}

	private void Update()
	{
		DetermineTutorialObjectsActive();
	}
#endregion

#region public methods

	/// <summary>
	/// Called from <see cref="EventDispatcher"/>.
	/// </summary>
	public void OnClickEvent(MouseEvent e)
	{
		// Unsubscribing first stops a second click from closing again while Destroy is still
		// pending.
		RemoveClickListener();
		Close();
	}

	public void OnButtonClick()
    {
        RemoveClickListener();
        Close();
    }

	public void OnToggle(bool value)
	{
		// Only switching the toggle on counts as completing the step.
		if (value)
		{
			RemoveClickListener();
			Close();
		}
	}

	/// <summary>
	/// Locks the tutorial and stops listening for clicks.
	/// </summary>
	private void Close()
	{
		// Recording the key makes later OnEnable calls destroy this component straight away.
		PlayerHandler.CurrentPlayer.progress.AddToList(ProgressID.playerTutorial, key);

		// Not null here, because listeners are only added in the same step that creates the
		// instances.
		foreach (var tutorialObject in tutorialObjectInstances)
		{
			Destroy(tutorialObject);
		}

		Destroy(this);
	}

	private void SetIsClickableMethod()
	{
		// EventDispatcher wins over Selectable. The listener methods use the same order, so they
		// always target the same component.
		EventDispatcher dispatcher = gameObject.GetComponentInChildrenRecursive<EventDispatcher>();
		if (dispatcher != null)
		{
			isClickableMethod = dispatcher.IsClickable;
			return;
		}

		UnityEngine.UI.Selectable selectable = gameObject.GetComponentInChildrenRecursive<Selectable>();
		if(selectable != null)
		{
			isClickableMethod = selectable.IsInteractable;
			return;
		}

		if (isClickableMethod == null)
		{
			Debug.Log(name + " not clickable");
			// With no clickable component, the tutorial objects are never shown.
			isClickableMethod = () => false;
		}
	}

	/// <summary>
	/// Adds a listener for the click of this tutorial button.
	/// </summary>
	private void AddClickListener()
	{
		EventDispatcher dispatcher = gameObject.GetComponentInChildrenRecursive<EventDispatcher>();
		if (dispatcher != null)
		{
			dispatcher.gameObject.AddEventListener<MouseClickedEvent>(OnClickEvent);
			return;
		}

		UnityEngine.UI.Selectable selectable = gameObject.GetComponentInChildrenRecursive<Selectable>();
		if (selectable != null)
		{
			// Other Selectable types get no listener.
			if (selectable is Button)
			{
				Button castButton = (Button)selectable;
				castButton.onClick.AddListener(OnButtonClick);
				return;
			}
			else if (selectable is Toggle)
			{
				Toggle castToggle = (Toggle)selectable;
				castToggle.onValueChanged.AddListener(OnToggle);
				return;
			}
		}
	}

	private void RemoveClickListener()
	{
		EventDispatcher dispatcher = gameObject.GetComponentInChildrenRecursive<EventDispatcher>();
		if (dispatcher != null)
		{
			dispatcher.gameObject.RemoveEventListener<MouseClickedEvent>(OnClickEvent);
			return;
		}

		UnityEngine.UI.Selectable selectable = gameObject.GetComponentInChildrenRecursive<Selectable>();
		if (selectable != null)
		{
			if (selectable is Button)
			{
				Button castButton = (Button)selectable;
				castButton.onClick.RemoveListener(OnButtonClick);
				return;
			}
			else if(selectable is Toggle)
			{
				Toggle castToggle = (Toggle)selectable;
				castToggle.onValueChanged.RemoveListener(OnToggle);
				return;
			}
		}
	}
#endregion
}
