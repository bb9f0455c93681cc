/*
 * Applies a chosen sorting layer and order to the first Renderer on this object or its children,
 * on enable, in edit mode too, and whenever Layer or Order is set.
 */
using Candlelight;
using UnityEngine;

[ExecuteInEditMode]
public class SortingLayerOverride : MonoBehaviour
{
	public enum SortingLayer
	{
		Default,
		Items,
		Background,
		GUI,
		Top,
		Effects,
		Decorators,
		Card,
	}

	[SerializeField]
	[PropertyBackingField("Layer")]
	private SortingLayer sortingLayer;

	[PropertyBackingField("Order")]
	[SerializeField]
	private int sortingOrder;

	public SortingLayer Layer
	{
		get { return sortingLayer; }
		set
		{
			sortingLayer = value;
			UpdateLayer();
		}
	}

	public int Order
	{
		get { return sortingOrder; }
		set
		{
			sortingOrder = value;
			UpdateLayer();
		}
	}

	private void OnEnable()
	{
		UpdateLayer();
	}

	private void UpdateLayer()
	{
		Renderer r = GetComponentInChildren<Renderer>();

		if (r != null)
		{
			// The enum name is used as the layer name, so each value must match a sorting layer
			// defined in the project.
			r.sortingLayerName = sortingLayer.ToString();
			r.sortingOrder = sortingOrder;
		}
	}
}
