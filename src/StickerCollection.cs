/*
 * Asset holding the sticker data the book and shop build their stickers from.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class StickerCollection : ScriptableObject {
	public List<StickerData> stickers;
}
