/*
 * Draggable letter block moved by physics. Mouse down attaches a SpringJoint2D to the pointer and
 * raises the block's sorting order. FixedUpdate moves the joint's target to the mouse, and takes a
 * slotted block out of its slot once it has moved past dragLimit. Mouse up restores gravity and
 * throws the block, then treats a short move as a click or drops the block into the slot under its
 * centre. RevertToHomeSlot springs a block back to its stored position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuateVia.ingame;
using QuateVia.game;
using QuateVia.adaptation;

public class WordFormingItem : SpriteTrialObject
{
	private const int TOPMOST_SORTING_ORDER = 10;
	private const int BACKGROUND_SORTING_ORDER = -10;
	
	private BaseWritingGame baseWritingGame;
	private Vector3 startDragPoint;
	[Header("WordFormingItem")]
	public Rigidbody2D rb2D;
	public SpringJoint2D joint2D;
	public BoxCollider2D coll2D;
	private float defaultJointFreq;
	private bool isDragging;
	private Vector2 prevPosition;
	protected float dragLimit = 0.04f;
	private WaitForSeconds revertWait = new WaitForSeconds(0.5f); // hard-coding delay 0.5s for gravity , no need to keep changing public variable in inspector then

	private Renderer _renderer;
	private Renderer _textRenderer;
	private int defaultSortingOrderSprite;
	private int defaultSortingOrderText;

	protected override void Awake()
	{
		base.Awake();
		gameObject.AddEventListener<MouseDownEvent>(HandleMouseDown);
		gameObject.AddEventListener<MouseUpEvent>(HandleMouseUp);
		// Stored because dragging sets frequency to zero, and both mouse up and RevertToHomeSlot
		// restore it.
		defaultJointFreq = joint2D.frequency;
		_renderer = GetComponent<Renderer>();
		_textRenderer = GetComponentInChildren<TMPro.TextMeshPro>().GetComponent<Renderer>();
		defaultSortingOrderSprite = _renderer.sortingOrder;
		defaultSortingOrderText = _textRenderer.sortingOrder;
	}
	
	public void SendToFront()
	{
		_renderer.sortingOrder = TOPMOST_SORTING_ORDER;
		// The text sorts one above the sprite so the letter stays visible on its own block.
		_textRenderer.sortingOrder = TOPMOST_SORTING_ORDER + 1;
	}
	
	public void RestoreSortingOrder()
	{
		_renderer.sortingOrder = defaultSortingOrderSprite;
		_textRenderer.sortingOrder = defaultSortingOrderText;
	}

	public void SendToBack()
	{
		_renderer.sortingOrder = BACKGROUND_SORTING_ORDER;
		_textRenderer.sortingOrder = BACKGROUND_SORTING_ORDER + 1;
	}

	private void HandleMouseDown(MouseEvent e)
	{
		if (!baseWritingGame.AllowInteraction)
			return;

		var tr = gameObject.transform;
		startDragPoint = tr.position;
		// Zero gravity and drag 10 let the stiff zero-frequency joint pull the block without
		// falling. The local anchor holds the block at the point that was clicked.
		rb2D.gravityScale = 0;
		rb2D.drag = 10;
		joint2D.connectedAnchor = startDragPoint;
		joint2D.enabled = true;
		joint2D.frequency = 0;
		isDragging = true;
		prevPosition = rb2D.position;
		baseWritingGame.IgnoreBlockCollisions(this, true);
		this.SendToFront();
		Vector2 anchor = tr.InverseTransformPoint(Camera.main.ScreenToWorldPoint(GInput.mousePosition));
		joint2D.anchor = anchor;
	}

	private void FixedUpdate()
	{
		if (!baseWritingGame.AllowInteraction)
			return;
		if (isDragging)
		{
			Vector2 mousePosition = Camera.main.ScreenToWorldPoint(GInput.mousePosition);
			joint2D.connectedAnchor = mousePosition;
			prevPosition = rb2D.position;

			
			// A block flagged "inslot" moves to the trial items layer once it is 0.04 units
			// (compared squared) from where the drag began.
			if (gameObject.layer != baseWritingGame.trialItemsLayer )//within trial
			{
				
				if ((transform.position - startDragPoint).sqrMagnitude >= dragLimit * dragLimit)
				{
					object inSlot = gameObject.GetInternalData("inslot");
					if (inSlot != null && inSlot.Equals(true))
					{
						gameObject.layer = baseWritingGame.trialItemsLayer;
						baseWritingGame.IgnoreBlockCollisions(this, true);
					}
				}
			}

        }
	}

	private void HandleMouseUp(MouseEvent e)
	{
		if (!baseWritingGame.AllowInteraction)
			return;
		var tr = gameObject.transform;
		rb2D.gravityScale = 1;
		rb2D.drag = 0f;
		isDragging = false;
		joint2D.enabled = false;
		joint2D.frequency = defaultJointFreq;
		joint2D.anchor = Vector2.zero;
		// Velocity is the last physics step's displacement times 25, so the block keeps momentum
		// on release.
		rb2D.velocity = (rb2D.position - prevPosition) * 25;
		baseWritingGame.IgnoreBlockCollisions(this, false);
		RestoreSortingOrder();
		object inSlot = gameObject.GetInternalData("inslot");
		// A move under dragLimit counts as a click. A loose block goes to the first free slot
		// (none when the index is -1); a slotted block is sent home.
		if ((tr.position - startDragPoint).sqrMagnitude < dragLimit * dragLimit)
		{
			if (inSlot == null || inSlot.Equals(false))
			{
				int freeIndex = baseWritingGame.GetFreeAnswerSlot();
				if (freeIndex != -1)
				{
					baseWritingGame.MoveToAnswerSlot(this, freeIndex);
				}
			}
			else
			{
				StartCoroutine(RevertToHomeSlot(0));
			}
		}
		else
		{
			// A real drag frees the block's old slot, then tests whether the renderer centre is
			// strictly inside each answer slot's bounds.
			if (inSlot != null && inSlot.Equals(true))
			{
				baseWritingGame.FreeSlot(this);
				baseWritingGame.lastChosenObject = null;
			}

			Bounds bounds = gameObject.GetComponent<Renderer>().bounds;
			for (int i = 0; i < baseWritingGame.answer.Count; i++)
			{
				GameObject go = baseWritingGame.answerSlots[i];
				Bounds bounds2 = go.GetComponent<Renderer>().bounds;
                
				if (bounds.center.x > bounds2.min.x)
				{

					if (bounds.center.x < bounds2.max.x)
					{
						if (bounds.center.y > bounds2.min.y)
						{
							if (bounds.center.y < bounds2.max.y)
							{
								//so block is in Slot gameObject;
								BaseTrialObject slotBlock = baseWritingGame.answer[i];
								// An occupied slot is taken only if its block is clickable; that
								// block is sent home first. The first slot hit ends the search.
								bool isClickable = slotBlock == null || slotBlock.gameObject.IsClickable();
								if (slotBlock == null)
								{
									baseWritingGame.MoveToAnswerSlot(this, i);
								}
								else if (isClickable)
								{
									var behaviour = slotBlock.GetComponent<WordFormingItem>();
									behaviour.StartCoroutine(behaviour.RevertToHomeSlot(0));
									baseWritingGame.MoveToAnswerSlot(this, i);
								}

								break;
							}
						}
					}
				}
			}
		}

	}

	internal BaseWritingGame Game
	{
		get { return baseWritingGame; }
		set { baseWritingGame = value; }
	}

	/// <summary>
	/// Frees the slot and disables collision and gravity, then waits a frame. It pulls the joint
	/// toward the position stored as "oldx"/"oldy" (read as double) for half a second, then
	/// restores physics.
	/// </summary>
	public IEnumerator RevertToHomeSlot(float waitTime)
	{
		
		if (waitTime > 0) {
			yield return new WaitForSeconds (waitTime);
		}

		baseWritingGame.FreeSlot(this);
		RestoreSortingOrder();
		coll2D.enabled = false;
		rb2D.gravityScale = 0;
		yield return null;
		double gotoX = (double)gameObject.GetInternalData("oldx");
		double gotoY = (double)gameObject.GetInternalData("oldy");
		joint2D.connectedAnchor = new Vector2((float)gotoX, (float)gotoY);
		joint2D.enabled = true;
		yield return revertWait;
		coll2D.enabled = true;
		rb2D.gravityScale = 1;
		rb2D.velocity = Vector2.zero;
		joint2D.frequency = defaultJointFreq;
		joint2D.enabled = false;
		baseWritingGame.lastChosenObject = null;

	}
}
