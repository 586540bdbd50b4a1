/*
 * Destroys the linked shield objects once every assigned core has been destroyed; null entries in
 * either array are skipped.
 */
using UnityEngine;

namespace Oblerio
{
    public class EnergyLink : MonoBehaviour
    {
        public EnergyCore[] EnergyCores;
        public GameObject[] EnergyShields;

        private int core_to_destroy_count;
        void Start()
        {
            foreach (var core in EnergyCores)
            {
                if (core != null)
                {
                    core_to_destroy_count++;

                    core.Destroyed += CoreDestroyed;
                }
            }
        }

        private void CoreDestroyed(EnergyCore core)
        {
            // Unsubscribing makes each core count once; e.g. three cores need three separate
            // destructions before the shields go.
            core.Destroyed -= CoreDestroyed;

            core_to_destroy_count--;

            if (core_to_destroy_count == 0)
            {
                foreach (var shield in EnergyShields)
                    if (shield != null)
                        Destroy(shield);
            }
        }
    }
}
