/*
 * Internal contract: serialize player data to bytes, save bytes to disk, and return the player it
 * belongs to.
 */
using QuateVia.player;

internal interface ISaveablePlayerData
{

	void SaveToDisk(byte[] data);
	Player GetPlayer();
	byte[] Serialize();
}
