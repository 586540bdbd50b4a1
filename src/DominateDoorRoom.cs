/*
 * Dominate room with a door and a respawn base. Capturing it opens the door, shows the spawn base
 * with the remaining lives and makes it the session's active room, so the player respawns there.
 * Restore closes the door, hides the base and refills the lives to BaseLives.
 */
using UnityEngine;

namespace Oblerio
{
    public class DominateDoorRoom : DominateRoom
    {
        public GameObject DoorBlock;
        public int BaseLives;

        [HideInInspector] public int CurrentLives;

        [HideInInspector] public SpawnBase SpawnBase;

        public bool DisableAmmoSpawner = true;

        DominateGameSession Session;


        protected override void Awake()
        {
            base.Awake();
            Session = FindObjectOfType<DominateGameSession>();

            CurrentLives = BaseLives;

            SpawnBase = GetComponentInChildren<SpawnBase>();
            SpawnBase.gameObject.SetActive(false);
        }

        protected override void OnCoreDestroyed(DominateCore core)
        {
            base.OnCoreDestroyed(core);

            DoorBlock.SetActive(false);

            SpawnBase.gameObject.SetActive(true);
            // Prefixes a zero, so 3 lives shows as 03.
            SpawnBase.LivesText.text = "0" + CurrentLives;

            Session.ActiveRoom = this;
        }

        public override void Restore()
        {
            base.Restore();

            DoorBlock.SetActive(true);

            SpawnBase.gameObject.SetActive(false);

            CurrentLives = BaseLives;
        }
    }
}
