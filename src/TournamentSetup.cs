/*
 * Chooses the tournament team before the game scene loads. After three seconds, it loads the saved
 * team from PlayerPrefs. If a team is known, it continues to the next scene unless Jump and Shoot
 * are both held, in which case it shows the red, blue and spectator buttons. Picking a team stores
 * it in the static team_id, which outlives scene loads, and in PlayerPrefs, then loads the next
 * scene.
 */
using UnityEngine;
using System.Collections;

namespace Oblerio
{
    public class TournamentSetup : MonoBehaviour
    {
        const string PlayerPrefsTeamKey = "TournamentSetup.Team";

        static RoomObjectID team_id = RoomObjectID.None;
        public static RoomObjectID TeamID {  get { return team_id; } }

        public GameObject SetupText;
        public GameObject RedButton;
        public GameObject BlueButton;
        public GameObject SpecButton;

        IEnumerator Start()
        {
            Debug.Log("TeamID: " + TeamID);

            RedButton.SetActive(false);
            BlueButton.SetActive(false);
            SpecButton.SetActive(false);
            SetupText.SetActive(true);

            yield return new WaitForSeconds(3f);

            PlayerInputAction jump_action = PlayerInput.GetAction("Jump");
            PlayerInputAction shoot_action = PlayerInput.GetAction("Shoot");

            LoadTeamID();

            if (TeamID != RoomObjectID.None)
            {
                // When a team is already saved, holding both buttons at the moment of this check
                // is the only way to reach the team buttons.
                if (!jump_action.IsPressed || !shoot_action.IsPressed)
                {
                    LoadGame();
                    yield break;
                }
            }
            
            RedButton.SetActive(true);
            BlueButton.SetActive(true);
            SpecButton.SetActive(true);
            SetupText.SetActive(false);
        }

        void LoadGame()
        {
            Game.NextScene();
        }

        public void SetTeam(RoomObjectID team_id)
        {
            TournamentSetup.team_id = team_id;
            PlayerPrefs.SetInt(PlayerPrefsTeamKey, (int)team_id);
            
            LoadGame();
        }

        void LoadTeamID()
        {
            if (PlayerPrefs.HasKey(PlayerPrefsTeamKey)) 
            {
                int id = PlayerPrefs.GetInt(PlayerPrefsTeamKey);
                RoomObjectID team_id = (RoomObjectID)id;

                // Only Team1, Team2 and SpectatorTeam are accepted; any other stored number leaves
                // team_id unchanged.
                if (team_id == RoomObjectID.Team1 || team_id == RoomObjectID.Team2 || team_id == RoomObjectID.SpectatorTeam)
                {
                    TournamentSetup.team_id = team_id;
                }
            }
        }
    }
}
