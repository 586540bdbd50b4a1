/*
 * Session holding a total and a collected count of pickups, both hidden from the inspector.
 */
using UnityEngine;

namespace Oblerio
{
    public class CollectGameSession : GameSession
    {
        [HideInInspector]
        public int PickupCountTotal;
        [HideInInspector]
        public int PickupCountCollected;
    }
}
