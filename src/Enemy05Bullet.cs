/*
 * Adds no members, so it behaves exactly as PhysicsBullet.
 */
using UnityEngine;

namespace Oblerio
{
    public class Enemy05Bullet : PhysicsBullet
    {
    }
}
