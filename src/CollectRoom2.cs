/*
 * Room whose points come from child point boxes; a box counts only if it names a pickup prefab.
 */
namespace Oblerio
{
    public class CollectRoom2 : CollectRoomBase
    {
        private void Awake()
        {
            var boxes = GetComponentsInChildren<PointBox>();

            foreach (var box in boxes)
                if (!string.IsNullOrEmpty(box.PointPickupPrefabName))
                {
                    PointCountTotal++;

                    box.OnPickuped += OnPointBoxPickup;
                }
        }

        private void OnPointBoxPickup(PointBox box, BasePickup point)
        {
            // A box adds to the count only once; later pickups from the same box, even after a
            // restore, are not counted.
            box.OnPickuped -= OnPointBoxPickup;

            OnPointPickup(point);
        }
    }
}
