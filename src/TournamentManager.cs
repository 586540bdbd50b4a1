/*
 * Drives tournament mode from the team stored in TournamentSetup. With no team, it shows only the
 * team selection canvas and removes both this component and the HealthMonitor. Otherwise it shows
 * the match and tournament canvases, registers handlers for the start, stop and add-time match
 * messages, and waits to join a room. Joining shows the message box for the player's team; a start
 * message hides it, starts the match clock, and either enters spectating or joins the team.
 */
using UnityEngine;

namespace Oblerio
{
    public class TournamentManager : NetworkComponent
    {
        PlayersManager players;
        SpectateManager spectate;

        public TournamentCanvas TurnamentCanvas;
        public TeamSelectCanvas TeamSelectCanvas;
        public MatchCanvas MatchCanvas;



        void Start()
        {
            if (TournamentSetup.TeamID == RoomObjectID.None)
            {
                MatchCanvas.gameObject.SetActive(false);
                TurnamentCanvas.gameObject.SetActive(false);
                TeamSelectCanvas.gameObject.SetActive(true);

                // Destroy takes effect after this frame's updates, and this branch makes no
                // subscriptions, so no handlers are left behind.
                Destroy(GetComponent<HealthMonitor>());
                Destroy(this);
            }
            else
            {
                MatchCanvas.gameObject.SetActive(true);
                TurnamentCanvas.gameObject.SetActive(true);
                TeamSelectCanvas.gameObject.SetActive(false);

                players = FindObjectOfType<PlayersManager>();
                players.OnJoinedToRoom += OnJoinedToRoom;

                net.AddMessageHandler(NetworkMessageType.StartMatch, OnStartMatch);
                net.AddMessageHandler(NetworkMessageType.StopMatch, OnStopMatch);
                net.AddMessageHandler(NetworkMessageType.AddMatchTime, OnAddMatchTime);

                GameSession session = FindObjectOfType<GameSession>();
                session.RebootTimeout = float.MaxValue;

                spectate = FindObjectOfType<SpectateManager>();
            }
        }

        void OnJoinedToRoom()
        {
            Debug.Log("TournamentSetup.TeamID: " + TournamentSetup.TeamID);
            TurnamentCanvas.canvas.enabled = true;

            // Any other team value leaves the three message boxes as they were.
            switch (TournamentSetup.TeamID)
            {
                case RoomObjectID.Team1:
                    TurnamentCanvas.RedTeamMessageBox.SetActive(true);
                    TurnamentCanvas.BlueTeamMessageBox.SetActive(false);
                    TurnamentCanvas.SpecTeamMessageBox.SetActive(false);
                    break;
                case RoomObjectID.Team2:
                    TurnamentCanvas.RedTeamMessageBox.SetActive(false);
                    TurnamentCanvas.BlueTeamMessageBox.SetActive(true);
                    TurnamentCanvas.SpecTeamMessageBox.SetActive(false);
                    break;
                case RoomObjectID.SpectatorTeam:
                    TurnamentCanvas.RedTeamMessageBox.SetActive(false);
                    TurnamentCanvas.BlueTeamMessageBox.SetActive(false);
                    TurnamentCanvas.SpecTeamMessageBox.SetActive(true);
                    break;
            }
        }

        void OnStartMatch(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {
            // Each of the three match messages carries one float of time as its payload.
            float time = reader.ReadSingle();

            MatchCanvas.StartMatch(time);
            TurnamentCanvas.canvas.enabled = false;

            if (TournamentSetup.TeamID == RoomObjectID.SpectatorTeam)
            {
                // Spectators activate SpectateManager with a null argument instead of joining a
                // team.
                spectate.Activate(null);
            }
            else
            {
                players.JoinTeam(TournamentSetup.TeamID);
            }
        }

        void OnStopMatch(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {
            float time = reader.ReadSingle();
            // The received value replaces the clock's time; AddMatchTime likewise sets the time
            // rather than adding to it.
            MatchCanvas.StopMatch(time);
        }

        void OnAddMatchTime(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {
            float time = reader.ReadSingle();
            MatchCanvas.AddTime(time);
        }
    }
}
