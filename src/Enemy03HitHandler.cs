/*
 * Lets a child collider of an Enemy03 take hits by passing each one unchanged to the Enemy03 found
 * above it at Start, and returns that enemy's kill result.
 */
using UnityEngine;

namespace Oblerio
{
    public class Enemy03HitHandler : MonoBehaviour, IHitHandler
    {
        Enemy03 enemy;

        void Start()
        {
            enemy = GetComponentInParent<Enemy03>();
        }

        public bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int amount)
        {
            return enemy.ApplyHit(source_id, source_type,source, direction, point, amount);
        }
    }
}
