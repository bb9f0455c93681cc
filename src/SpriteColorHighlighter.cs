using UnityEngine;
using System.Collections.Generic;
using QuateVia.game;
using System.Linq;

/// <summary>
/// Handles highlighting of a normal item using its sprite component.
/// </summary>
public class SpriteColorHighlighter : ItemHighlighter
{
	public bool useChildRenderers = false;
	/// <summary>
	/// Matched by substring: a renderer is dropped when its object name occurs anywhere in this
	/// string, e.g. "Shadow,Text" drops "Shadow", "Text" and also "Sha".
	/// </summary>
	public string ignoredRenderers;

	public Color baseColor = Color.white;
	public Color highlightColor = Color.white;
	public Color disabledColor = Color.gray;
	public Color pressedColor = new Color(0f, 0f, 0f, 0f);

	// List of sprites to be highlighted
	private List<SpriteRenderer> renderers = new List<SpriteRenderer>();

	void Awake()
	{
		SpriteRenderer sprite = gameObject.GetComponent<SpriteRenderer>();
		// Get the highlightable sprites
		if (useChildRenderers)
		{
			gameObject.GetComponentsInChildren<SpriteRenderer>(renderers);
			if (!string.IsNullOrEmpty(ignoredRenderers))
			{
				for (int i = 0; i < renderers.Count; i++)
				{
					if (ignoredRenderers.Contains(renderers[i].gameObject.name))
					{
						// Step back so the element shifted into slot i is checked too.
						renderers.RemoveAt(i--);
					}
				}
			}
		}
		else
		{
			renderers.Add(sprite);
		}

		gameObject.AddEventListener<MouseEnterEvent>(HandleMouseEnter);
		gameObject.AddEventListener<MouseExitEvent>(HandleMouseExit);
		// Press colouring is only wired up when pressedColor is visible; the default transparent
		// colour turns it off.
		if (pressedColor.a > 0)
		{
			gameObject.AddEventListener<MouseDownEvent>(HandleMouseDown);
			gameObject.AddEventListener<MouseUpEvent>(HandleMouseUp);
		}

		EventDispatcher.RegisterClickableItemComponent(gameObject, this);
	}
	
	void OnEnable()
	{
		// A zero-alpha baseColor means the first renderer's colour is taken and copied to the
		// rest; at least one renderer is required.
		if (baseColor.a <= 0)  // color not defined in Unity Editor
		{
			baseColor = renderers[0].color;
			for (int i = 1; i < renderers.Count; i++)
				renderers[i].color = baseColor;  // group members have same color
		}
		else
		{
			for (int i = 0; i < renderers.Count; i++)
				renderers[i].color = baseColor;  // group members have same color
		}
	}
	
	void OnDisable()
	{
		// Greys out only when the sprites still show baseColor, so a highlighted or pressed group
		// keeps its colour. A zero-alpha disabledColor skips this.
		if (disabledColor.a > 0 && renderers[0].color == baseColor) // color defined in Unity Editor
		{
			for (int i = 0; i < renderers.Count; i++)
				renderers[i].color = disabledColor;  // group members have same color
		}
	}

	/// <summary>
	/// Sets the color to which the handled sprites' colors will be set
	/// </summary>
	public void SetSpriteColors(Color color)
	{
		for (int i = 0; i < renderers.Count; i++)
			renderers[i].color = color;  // group members have same color
	}
	
	private void HandleMouseEnter(MouseEvent e)
	{
		// Listeners stay registered; a disabled component just ignores the events.
		if (!enabled) return;
        // Entering with the button held shows the pressed colour rather than the highlight.
        if (pressedColor.a > 0 && e.isPressed)
        {
            SetSpriteColors(pressedColor);
        }
        else
        {
            SetSpriteColors(highlightColor);
        }
	}
	
	private void HandleMouseExit(MouseEvent e)
	{
		if (!enabled) return;
		SetSpriteColors(baseColor);
	}

	private void HandleMouseDown(MouseEvent e)
	{
		if (!enabled) return;
		SetSpriteColors(pressedColor);
	}
	
	private void HandleMouseUp(MouseEvent e)
	{
		if (!enabled) return;
		SetSpriteColors(highlightColor);
	}
}
