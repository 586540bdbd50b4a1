/*
 * Session settings holding the pool name of the point pickup that killed enemies drop.
 */
namespace Oblerio
{
    public class BreakThroughGameSession : GameSession
    {
        public string PointPickupPrefabName;
    }
}
