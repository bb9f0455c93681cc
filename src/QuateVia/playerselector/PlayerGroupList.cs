/*
 * A dropdown for switching the current user's player group. Start hides the object when the user
 * has at most one group. Otherwise it puts a fixed default-group label at option 0, adds the other
 * group names and selects the current group. Update disables the dropdown while the auth, game or
 * log server is processing. GroupChanged maps the chosen index back to a group name. If that name
 * differs from the current group, ReloadPlayerGroup switches groups, saves the user, forces a
 * player reload and reopens the player selector.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using System;

using QuateVia.user;
using QuateVia.player;
using QuateVia.connection;

namespace QuateVia.playerselector
{
    public class PlayerGroupList : MonoBehaviour
    {
        public Dropdown groupsDropdown;

        private void Start()
        {
            if (QuateVia.user.UserHandler.Instance.CurrentUser.PlayerGroupNames.Count <= 1)
            {
                Debug.Log("User's current groups: "
                          + QuateVia.user.UserHandler.Instance.CurrentUser.PlayerGroupNames.ListToString(','));

                gameObject.SetActive(false);
                return;
            }

            groupsDropdown.options.Clear();
            groupsDropdown.options.Add(new Dropdown.OptionData("Default player group"));

            // Stays 0, the default option, unless the current group is found in the list.
            int index = 0;

            for (int i = 0; i < QuateVia.user.UserHandler.Instance.CurrentUser.PlayerGroupNames.Count; ++i)
            {
                string name = QuateVia.user.UserHandler.Instance.CurrentUser.PlayerGroupNames[i];

                // The default group is skipped here because option 0 already stands for it.
                if (name == User.GetDefaultPlayerGroupName(QuateVia.user.UserHandler.Instance.CurrentUser.UserID))
                {
                    continue;
                }

                if (name == QuateVia.user.UserHandler.Instance.CurrentUser.CurrentGroup.groupName)
                {
                    // Count taken before Add is the index the name is about to get. With options
                    // "Default player group" and "A", current group "B" gets index 2.
                    index = groupsDropdown.options.Count;
                }

                groupsDropdown.options.Add(new Dropdown.OptionData(name));
            }

            groupsDropdown.value = index;
        }

        private void Update()
        {
            groupsDropdown.interactable = !AuthServer.InstanceProcessing
                                          && !GameServer.InstanceProcessing
                                          && !LogServer.InstanceProcessing;
        }

        public void GroupChanged(int newVal)
        {
            string newGroupName = null;

            // Option 0 carries a display label rather than a group name, so it maps back to the
            // user's default group name.
            if (newVal == 0)
            {
                newGroupName = User.GetDefaultPlayerGroupName(QuateVia.user.UserHandler.Instance.CurrentUser.UserID);
            }
            else
            {
                newGroupName = groupsDropdown.options[newVal].text;
            }

            // Choosing the group that is already current does nothing.
            if (newGroupName != QuateVia.user.UserHandler.Instance.CurrentUser.CurrentGroup.groupName)
            {
                ReloadPlayerGroup(newGroupName);
            }
        }

        private void ReloadPlayerGroup(string newGroupName)
        {
            Debug.Log("Loading group " + newGroupName);
            // Throws an ArgumentException for a name that is not in the user's group list.
            if (!QuateVia.user.UserHandler.Instance.CurrentUser.PlayerGroupNames.Contains(newGroupName))
            {
                throw new ArgumentException("User does not have rights to group " + newGroupName);
            }

            PlayerGroup group = PlayerGroup.LoadPlayerGroup(newGroupName);
            // When no saved group loads, a new empty group with that name is used.
            if (group == null)
            {
                group = new PlayerGroup(newGroupName);
            }

            QuateVia.user.UserHandler.Instance.CurrentUser.CurrentGroup = group;
            // Saves the user file before the players are reloaded and the selector scene is
            // activated.
            QuateVia.user.UserHandler.Instance.SaveToFile();

            Debug.Log("Current group: " + QuateVia.user.UserHandler.Instance.CurrentUser.CurrentGroup.groupName);

            PlayerSelector.ForcePlayersReload();

            Ekapeli.EkapeliInstance.ActivateModule(SceneName.PlayerSelector);
        }
    }
}
