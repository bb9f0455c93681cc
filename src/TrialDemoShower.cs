/*
 * Plays a step-by-step demo of a trial on an overlay canvas. RunDemo fades the overlay in, starts
 * RunDemoInternal and polls DemoRunning until ContinueButtonPressed clears it, then fades out and
 * destroys the target object. RunDemoInternal shows the non-target items spaced apart and plays
 * their sounds twice while MoveLetters closes the gaps, then plays the target item's sounds twice.
 * The coroutines share spacingOriginal, highlightedIndex and LetterSoundsPlayed, and SpaceText
 * reads them each time it rebuilds the rich text. ReplayButtonPressed restarts RunDemoInternal
 * from scratch.
 */
using UnityEngine;
using TMPro;
using QuateVia.adaptation;
using QuateVia.sound;
using QuateVia.ingame;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using System.Text;

public class TrialDemoShower : MonoBehaviour {

	public UnityEngine.UI.Image backGround;
	public GameObject trialDemoItem;
	public Canvas canvas;
	/// <summary>
	/// Counts finished sound passes; MoveLetters reads it to choose how fast the gaps close.
	/// </summary>
	int LetterSoundsPlayed;
	/// <summary>
	/// Current gap between items in TextMeshPro space units, shrunk to zero by MoveLetters.
	/// </summary>
	float spacingOriginal;
	/// <summary>
	/// Index into the non-target items that SpaceText colours orange; -1 means none.
	/// </summary>
	int highlightedIndex;
	public GameObject continueButton;
	public GameObject replayButton;
	/// <summary>
	/// Cleared only by ContinueButtonPressed, which ends the wait loop in RunDemo.
	/// </summary>
	bool DemoRunning = false;
	Trial trialDemo;
	TextMeshProUGUI text;
	GameObject target;
	Coroutine RunningDemo;
	public AudioSource DemoEndSoundEffect;
	QuateVia.sound.BaseSoundEngine soundEngine;
	int SeenDemosCount;
	
	protected internal virtual System.Collections.IEnumerator RunDemo (Trial trialDemo)
	{
		// Reads the stored count before the increment, so the first demo sees 0.
		SeenDemosCount = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting <int>(QuateVia.player.ProgressID.SeenDemosCount, 0);
		QuateVia.player.PlayerHandler.CurrentPlayer.progress.SetSetting (QuateVia.player.ProgressID.SeenDemosCount, SeenDemosCount + 1, QuateVia.player.DataChangeImportance.Normal);
		soundEngine = GameObject.FindObjectOfType<QuateVia.ingame.BaseTrialGame>().trialSoundEngine;
		this.trialDemo = trialDemo;
		continueButton.SetActive (false);
		replayButton.SetActive (false);
		// Alpha is snapped to zero, then faded to 0.8 over half a second.
		backGround.CrossFadeAlpha (0f, 0f, true);
		backGround.CrossFadeAlpha (0.8f, 0.5f, true);
		DemoRunning = true;
		canvas.enabled = true;
		
		Camera guiCamera = QuateVia.Game.GetGUICamera ();
		if (guiCamera != null)
		{
			canvas.renderMode = RenderMode.ScreenSpaceCamera;
			canvas.worldCamera = guiCamera;
			canvas.planeDistance = 1f;
		}
		
		yield return new WaitForSeconds (0.5f);
		RunningDemo = StartCoroutine (RunDemoInternal ());
		// Polled every 0.2 seconds until Continue is pressed.
		while (DemoRunning) {
			yield return new WaitForSeconds (0.2f);
		}
		if (DemoEndSoundEffect != null) {
			DemoEndSoundEffect.Play ();
		}
		text.CrossFadeAlpha (0f, 0.25f, true);
		backGround.CrossFadeAlpha (0f, 0.25f, true);
		yield return new WaitForSeconds (0.5f);
		canvas.enabled = false;
		// Destroying the target also destroys text, which is why the other coroutines check text
		// for null.
		Destroy (target);
		target = null;
		yield return new WaitForSeconds (0.75f);
	}
	
	protected internal virtual System.Collections.IEnumerator RunDemoInternal ()
	{
		// On replay, the previous target object is removed before a new one is built.
		if (target != null) {
			Destroy (target);
			target = null;
		}
		highlightedIndex = -1;
		LetterSoundsPlayed = 0;
		// After more than ten earlier views (SeenDemosCount of 11 or more), Continue is offered at
		// once instead of after the sounds.
		if (SeenDemosCount > 10)
		{
			continueButton.SetActive (true);
		}
		Rect canvasRect = canvas.GetComponent<RectTransform> ().rect;
		List<TrialItem> items2 = new List<TrialItem> ();
		TrialItem targetItem = null;
		for (int i = 0; i < trialDemo.Items.Count; ++i) {
			TrialItem trialItem = trialDemo.Items [i];
			if (!trialItem.isTarget) {
				items2.Add (trialItem);
			} else {

				GameObject o = Create (trialItem.PlainText);
				target = o;
				
				targetItem = trialItem;
			}
		}
		text = target.GetComponentInChildren<TextMeshProUGUI> ();

		// The layout width equals the canvas height, centred horizontally; with a height of 1000
		// and 6 items, spacing is 0.2 * 1000 / 5 = 40.
		float areaXMin = canvasRect.center.x - canvasRect.height * 0.5f;
		float areaXMax = canvasRect.center.x + canvasRect.height * 0.5f;
		spacingOriginal = 0.2f  * ((areaXMax - areaXMin) / (items2.Count - 1));
		text.text = SpaceText (spacingOriginal, items2);
		// Runs alongside the sound passes; it speeds up once LetterSoundsPlayed reaches 1.
		Coroutine LetterMover = StartCoroutine (MoveLetters (text, items2));
		yield return new WaitForSeconds (0.4f);

		yield return StartCoroutine (PlayLetterSounds (text, items2, targetItem, soundEngine, 0.5f));
		LetterSoundsPlayed++;
		// Waits until the spacing has reached zero before the second, tighter pass, whose -0.2 gap
		// overlaps consecutive sounds.
		yield return LetterMover;
		yield return StartCoroutine (PlayLetterSounds (text, items2, targetItem, soundEngine, -0.2f));
		LetterSoundsPlayed++;

		
		for(int i = 0; i < 2; i++){
			yield return new WaitForSeconds(1f);
			bool playedTarget = false;
			
			if(text == null){
				yield break;
			}
			// Shows only the target text in orange while its sounds play; the completion callback
			// restores plain text.
			text.text = "<#FF8000>" + targetItem.PlainText + "</color>";
			if(DemoRunning)
			{
				soundEngine.LoadAndQueueSounds(targetItem.ItemSounds, delegate(QueuedSound f) {
					playedTarget = true;	
					if (text == null)
					{
						return;
					}
					text.text = targetItem.PlainText;
				}, null, 0f, 0f);
				while(!playedTarget){
					yield return new WaitForSeconds(0.2f);
				}
				continueButton.SetActive (true);
				replayButton.SetActive (true);

			}
		}
		if (DemoRunning)
		{
			continueButton.SetActive (true);
			replayButton.SetActive (true);
		}
	}
	
	protected internal virtual IEnumerator PlayLetterSounds(TextMeshProUGUI text, List<TrialItem> items2, TrialItem targetItem, BaseSoundEngine soundEngine, float timeInBetweenSounds)
	{
		List<float> lengths = new List<float>();
		List<AudioClip> clips = new List<AudioClip>();
		bool lengthsFound = true;
		for(int i = 0; i < items2.Count; i++){
			// Uses each item's first sound clip; one clip without a positive length switches every
			// item to queued playback.
			AudioClip c = BaseSoundEngine.LoadClip(items2[i].FirstItemSound);
			float l = c.length;
			if(l <= 0){
				lengthsFound = false;
			}
			lengths.Add(l);
			clips.Add(c);
		}
		if(lengthsFound)
		{
			for (int i = 0; i < items2.Count; i++)
			{
				highlightedIndex = i;
                if (text == null)
                {
                    yield break;
                }
				text.text = SpaceText(spacingOriginal, items2);
				soundEngine.PlayIndependent(clips[i], 1f, 1f);
				// Waits for the clip length plus the gap, for example 0.6 + (-0.2) = 0.4 seconds.
				yield return new WaitForSeconds(lengths[i] + timeInBetweenSounds);
				highlightedIndex = -1;		
                if (text == null)
                {
                    yield break;
                }
				text.text = SpaceText(spacingOriginal, items2);
			}
		}
		else 
		{
			for (int i = 0; i < items2.Count; i++)
			{
				TrialItem item = items2[i];
				bool played = false;
				// The first callback clears the highlight and releases the wait loop; the second
				// highlights the current item.
				soundEngine.LoadAndQueueSounds (item.ItemSounds, delegate(QueuedSound b) {
					highlightedIndex = -1;
					text.text = SpaceText(spacingOriginal, items2);
					played = true;
				}, delegate(QueuedSound b) {
					highlightedIndex = i;
					text.text = SpaceText(spacingOriginal, items2);
				}, 0f, 1.5f);
				while(!played){
					yield return null;
				}
			}
		}
	}
	
	string SpaceText(float spacingOriginal, List<TrialItem> items2){
		StringBuilder s = new StringBuilder();
		for(int i = 0; i < items2.Count; i++){
			// A space tag is inserted only between items and only while the gap exceeds 0.01. For
			// two items with a gap of 40 and highlightedIndex 1, the result is
			// "A<space=40><#FF8000>B</color>".
			if(i > 0 && spacingOriginal > 0.01f){
				s.Append("<space=" + spacingOriginal + ">");
			}
			if (highlightedIndex == i)
			{
				s.Append ("<#FF8000>");
			}
			s.Append(items2[i].PlainText);
			if(highlightedIndex == i)
			{
				s.Append("</color>");
			}
		}
		return s.ToString();
	}
	
	protected internal virtual IEnumerator MoveLetters(TextMeshProUGUI text, List<TrialItem> items2)
	{
		float speed = 0f;
		while (spacingOriginal > 0f)
		{
			// Before the first pass ends, speed drifts toward 0.7; afterwards it eases toward 10.
			if (LetterSoundsPlayed == 1) {
				speed = Mathf.Lerp (speed, 10f, Time.deltaTime * 2f);
			} else {
				speed = Mathf.Lerp (speed, 0.7f, Time.deltaTime * 0.047f);
			}
			spacingOriginal = Mathf.Lerp (spacingOriginal, 0f, Time.deltaTime * speed);
			// The lerp only approaches zero, so below 10 a linear ten units per second is
			// subtracted and the value is clamped, which ends the loop.
			if (spacingOriginal < 10f)
			{
				spacingOriginal -= Time.deltaTime * 10f;
				if (spacingOriginal < 0f)
				{
					spacingOriginal = 0f;
				}
			}
            if (text == null)
            {
                yield break;
            }
            text.text = SpaceText (spacingOriginal, items2);
			yield return null;
		}
	}
	
	GameObject Create (string textToShow) {
		GameObject tempActive = Instantiate (trialDemoItem);
		tempActive.SetActive (true);
		TextMeshProUGUI textItem = tempActive.GetComponentInChildren<TextMeshProUGUI>();
		RectTransform textItemTransform = tempActive.GetComponent<RectTransform> ();
		textItemTransform.SetParent (canvas.transform, true);
		// Forces a layout so that textInfo.lineInfo holds current values before the width is read.
		textItem.ForceMeshUpdate();
		textItemTransform.localScale = Vector3.one;

		textItemTransform.anchoredPosition = Vector2.zero;
		float textWidth = textItem.textInfo.lineInfo[0].length;
		
		// The box height is fontSize + 40, and the width adds half that to the first line; a font
		// size of 60 gives a height of 100 and a width of line + 50.
		float sizeIntoWidth = textItem.fontSize + 40f;
		float sizeInWidth = textWidth;
		textItemTransform.sizeDelta = new Vector2 (sizeInWidth + sizeIntoWidth * 0.5f, sizeIntoWidth);
		
		return tempActive;
	}
	
	public void ContinueButtonPressed () {
		continueButton.SetActive (false);
		replayButton.SetActive (false);
		DemoRunning = false;
		// Stops any sounds still playing or queued.
		soundEngine.StopAllSounds(true);
	}
	
	public void ReplayButtonPressed () {
		if (RunningDemo != null)
		{
			// Only the RunDemoInternal coroutine is stopped and restarted; RunDemo keeps waiting
			// on DemoRunning.
			StopCoroutine (RunningDemo);
		}
		RunningDemo = StartCoroutine (RunDemoInternal ());
	}
}
