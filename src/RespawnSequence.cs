/*
 * Respawns the local player. It hides the body, waits, moves it to a spawn point, and half a
 * second later restores health, shows the body and refills ammo from the session. A new Exec stops
 * any sequence still running, so only the latest one finishes.
 */
using System.Collections;
using UnityEngine;

namespace Oblerio
{
    public class RespawnSequence : MonoBehaviour
    {
        public float RespawnTimeout = 3;
        public int RestoreHealth = 10;

        protected GameSession session;
        protected PlayerSpawnManager respawner;
        protected Coroutine coroutine;

        void Start()
        {
            session = GetComponent<GameSession>();
            respawner = GetComponent<PlayerSpawnManager>();
        }

        public void Exec(LocalPlayer player)
        {
            Exec(player, 0);
        }

        public void Exec(LocalPlayer player, float timeout)
        {
            if (coroutine != null) StopCoroutine(coroutine);
            coroutine = StartCoroutine(exec(player, timeout));
        }

        protected virtual IEnumerator exec(LocalPlayer player, float timeout)
        {
            player.HideBody();

            // A timeout of zero or less falls back to RespawnTimeout, which Exec(player) always
            // does.
            if (timeout > 0)
            {
                yield return new WaitForSeconds(timeout);
            } else
            {
                yield return new WaitForSeconds(RespawnTimeout);
            }

            respawner.Respawn(player.transform);
            yield return new WaitForSeconds(0.5f);

            player.Health.Restore(RestoreHealth);
            player.ShowBody();
            player.Shoot.SetAmmo(session.AmmoCount);

            coroutine = null;
            Section.Refresh();
        }
    }
}
