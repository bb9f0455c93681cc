/*
 * Trial item that can gray out its text and, with it, deactivate a linked ItemBlock; fading grays
 * it out at once without animation.
 */
using System.Collections;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.ingame.digging
{
/// <summary>
/// Block trial object.
/// </summary>
public class BlockTrialObject : TrialObject
{

	/// <summary>
	/// Gets or sets the block.
	/// </summary>
	/// <value>The block.</value>
	public ItemBlock Block { get; set; }
	private bool _grayOut;

	public override IEnumerator Fade()
	{
		GrayOutText = true;
		yield break;
	}

	public bool GrayOutText
	{
		get
		{
			return _grayOut;
		}

		set
		{
			if (_grayOut != value)
			{
				_grayOut = value;
				text.color = (value) == true ? Color.gray : Color.white;

				if (Block != null)
					Block.IsActive = !value;
			}
		}
	}

	public override void ResetTrialObject()
	{
		base.ResetTrialObject();
		if (Block != null)
			Block.IsActive = false;
		// The block link is cleared before GrayOutText is reset, so resetting does not reactivate
		// the old block.
		Block = null;
		GrayOutText = false;
	}
}
}
