/*
 * Base for player components; Velocity is zero unless a subclass overrides it.
 */
using UnityEngine;

namespace Oblerio
{
    public class Player : NetworkComponent
    {
        public virtual Vector3 Velocity { get { return Vector3.zero; } }
    }
}
