/*
 * Session type for this level, adding nothing to DominateGameSession.
 */
using UnityEngine;

namespace Oblerio
{
    public class Dominate01GameSession : DominateGameSession
    {
    }
}
