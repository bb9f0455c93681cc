/*
 * Shows an idle texture and, after random 5 to 10 s pauses, plays a back-and-forth frame animation
 * twice before returning to idle.
 */
using UnityEngine;
using System.Collections;
using QuateVia.utils;

[RequireComponent(typeof(MeshRenderer))]
public class Pirate : MonoBehaviour
{
	public Texture2D idleTexture;
	public Texture2D[] animationTextures;

	private Coroutine animationRoutine = null;

	protected void Start()
	{
		SetTexture(idleTexture);
	}

	private void SetTexture(Texture2D t)
	{
		GetComponent<Renderer>().material.mainTexture = t;
	}

	/// <summary>
	/// With four frames each pass shows 0,1,2,3,2,1,0 at 0.15 s per frame; clearing
	/// animationRoutine at the end lets FixedUpdate start the next round.
	/// </summary>
	IEnumerator Animate()
	{
		yield return new WaitForSeconds(RandRange.RandFloat(5, 10));
		for(int i=0; i<2; i++)
		{
			for(int j=0; j<animationTextures.Length-1; j++)
			{
				SetTexture(animationTextures[j]);
				yield return new WaitForSeconds(0.15f);
			}
			for(int j=animationTextures.Length-1; j>=0; j--)
			{
				SetTexture(animationTextures[j]);
				yield return new WaitForSeconds(0.15f);
			}
		}
		SetTexture(idleTexture);
		animationRoutine = null;
	}

	protected void FixedUpdate()
	{
		if (animationRoutine == null)
		{
			animationRoutine = StartCoroutine(Animate());
		}
	}
}
