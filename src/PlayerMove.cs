/*
 * Shared base for local and remote movement, holding the grounded flag.
 */
using UnityEngine;

namespace Oblerio
{
    public class PlayerMove : NetworkComponent
    {
        [HideInInspector]
        public bool IsGrounded;
    }
}
