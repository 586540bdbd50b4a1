/*
 * Game-over routine for the GameSession on the same object. It hides the player body, spawns the
 * session's death effect a unit above the player, waits three seconds and loads GameOverScene.
 */
using System.Collections;
using UnityEngine;

namespace Oblerio
{
    public class GameOverSequence : MonoBehaviour
    {
        public string GameOverScene = "GameOver";
        protected GameSession session;

        void Awake()
        {
            session = GetComponent<GameSession>();
        }

        public void Exec(LocalPlayer player)
        {
            StartCoroutine(OnExec(player));
        }

        protected virtual IEnumerator OnExec(LocalPlayer player)
        {
            player.HideBody();

            session.InstantiatePlayerDeathPrefab(player.transform.position+Vector3.up, player.transform.rotation);

            yield return new WaitForSeconds(3);
            Game.ChangeScene(GameOverScene);
        }
    }
}
