/*
 * Swaps a mesh item's material to highlightMaterial when the pointer enters and back to
 * baseMaterial when it leaves. Start registers the component and subscribes both handlers, which
 * act only while m_enabled, set in OnEnable and OnDisable, is true.
 */
using UnityEngine;
using QuateVia.game;

/// <summary>
/// Handles highlighting of a mesh item.
/// </summary>
public class MeshItemHighlighter : ItemHighlighter
{
	public Material baseMaterial;
	public Material highlightMaterial;
	
	private bool m_enabled = false;

	void Start()
	{
		EventDispatcher.RegisterClickableItemComponent(gameObject, this);

		gameObject.AddEventListener<MouseEnterEvent>(HandleMouseEnter);
		gameObject.AddEventListener<MouseExitEvent>(HandleMouseExit);
	}
	
	void OnEnable()
	{
		m_enabled = true;
	}
	
	void OnDisable()
	{
		m_enabled = false;
	}

	private void HandleMouseEnter(MouseEvent e)
	{
		// The materials are read from the sender's own highlighter component rather than from this
		// instance's fields.
		var gameObject = e.sender;
		
		if (m_enabled)
			gameObject.GetComponent<MeshRenderer>().material = gameObject.GetComponent<MeshItemHighlighter>().highlightMaterial;
	}

	private void HandleMouseExit(MouseEvent e)
	{
		var gameObject = e.sender;

		if (m_enabled)
			gameObject.GetComponent<MeshRenderer>().material = gameObject.GetComponent<MeshItemHighlighter>().baseMaterial;
	}
}
