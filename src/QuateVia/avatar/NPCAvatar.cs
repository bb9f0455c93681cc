/*
 * Gives an NPC avatar its look from NPCAvatarSettings: the assigned one, else the one on the
 * object, else a newly added one, all set before base setup runs.
 */
using UnityEngine;
using QuateVia.player;

namespace QuateVia.avatar
{
	public class NPCAvatar : BaseAvatar
	{
		public NPCAvatarSettings npcAvatarSettings;

		protected override void Awake()
		{
			if (npcAvatarSettings == null)
			{
				npcAvatarSettings = this.GetComponent<NPCAvatarSettings>();
			
				if (npcAvatarSettings == null)
				{
					npcAvatarSettings = gameObject.AddComponent<NPCAvatarSettings>();
				}
			}
			
			avatarCustomization = npcAvatarSettings;

			base.Awake();
		}
	}
}
