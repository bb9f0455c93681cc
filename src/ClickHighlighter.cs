/*
 * Shows a marker whose visibility is the highlight state. When the highlight is switched off while
 * the object is active and parented, it leaves a short-lived particle burst in the marker's colour
 * at the same spot. Callers position it against a surface, tint it and toggle it.
 */
using UnityEngine;

public class ClickHighlighter : MonoBehaviour {

	public ParticleSystem effectPrefab;

	Color _highlightColor;
	public Color HighlightColor {
		set 
		{
			// The material is written only on a real change; the stored colour also tints the
			// particle burst.
			if (value != _highlightColor) {
				_renderer.material.color = value;
				_highlightColor = value;
			}
		}
	}

	Renderer _renderer;

	public bool Highlighting {
		get {return _renderer.enabled;}
		set
		{
			if (value != Highlighting) {
				if (!value && gameObject.activeSelf && transform.parent != null)
				{
					DoHighlightingEffect();
				}
				_renderer.enabled = value;
			}
		}
	}

	void Awake () 
	{
		_renderer = GetComponent<Renderer>();

	}
	public void Reparent(Transform newParent)
	{
		transform.parent = newParent;
	}

	public void SetHighlightOffset(Vector3 offset, Vector3 offsetNormal)
	{
		transform.forward = -offsetNormal;
		transform.localPosition = offset;
		// The 0.025 world-unit nudge along the normal comes after the local placement and lifts
		// the marker off the surface.
		transform.position += offsetNormal.normalized * 0.025f;
	}

	public void DoHighlightingEffect()
	{
		if (effectPrefab != null)
		{
			ParticleSystem newEffect = Instantiate(effectPrefab) as ParticleSystem;
			
			newEffect.transform.parent = transform.parent;
			newEffect.transform.localPosition = transform.localPosition;
			newEffect.transform.rotation = transform.rotation;

			newEffect.startColor = _highlightColor;
			
			newEffect.Play();
			Destroy(newEffect.gameObject, newEffect.startLifetime);
		}

	}
}
