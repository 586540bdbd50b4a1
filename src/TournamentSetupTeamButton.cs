/*
 * On click, passes its TeamID to the scene's TournamentSetup, which saves it and loads the next
 * scene.
 */
using UnityEngine;

namespace Oblerio
{
    public class TournamentSetupTeamButton : MenuButton
    {
        public RoomObjectID TeamID;

        protected override void OnClick()
        {
            FindObjectOfType<TournamentSetup>().SetTeam(TeamID);
        }
    }
}
