/*
 * Serializable pairing of a sticker sprite with its integer id.
 */
using System;
using UnityEngine;

[Serializable]
public struct StickerData
{
	public Sprite sprite;

	public int id;
}
