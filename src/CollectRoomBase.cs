/*
 * Shared point counting for collect rooms. Each counted pickup raises OnPickuped, and reaching the
 * total raises OnComplete and logs a room-complete analytics event under the game object's name.
 */
using UnityEngine;

namespace Oblerio
{
    public class CollectRoomBase : MonoBehaviour
    {
        public int PointCountTotal;
        public int PointCountCollected;

        public event System.Action<CollectRoomBase> OnPickuped;
        public event System.Action<CollectRoomBase> OnComplete;


        public virtual void OnPointPickup(BasePickup point)
        {
            point.OnPickuped -= OnPointPickup;

            PointCountCollected++;

            TriggerOnPickup();

            // Equality rather than >= makes completion fire on the pickup that makes the counts
            // match; e.g. with a total of 3 it fires on the third.
            if (PointCountCollected == PointCountTotal)
                TriggerOnComplete();
        }

        protected void TriggerOnPickup()
        {
            if (OnPickuped != null)
                OnPickuped(this);
        }

        protected void TriggerOnComplete()
        {
            if (OnComplete != null)
                OnComplete(this);

            AnalyticsApi.LogEvent(gameObject.name, "level.room.complete");
        }
    }
}
