/*
 * Session type for the enemy gallery, adding nothing to GameSession.
 */
namespace Oblerio
{
    public class EnemyGalleryGameSession : GameSession
    {
    }
}
