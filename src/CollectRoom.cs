/*
 * Room whose points are the point pickups placed under it; each pickup's OnPickuped feeds the
 * shared counting in CollectRoomBase.
 */
namespace Oblerio
{
    public class CollectRoom : CollectRoomBase
    {
        private void Awake()
        {
            var pointPickups = GetComponentsInChildren<PointPickup>();
            PointCountTotal = pointPickups.Length;

            if (pointPickups != null)
                for (int i = 0; i < pointPickups.Length; i++)
                    pointPickups[i].OnPickuped += OnPointPickup;
        }
    }
}
