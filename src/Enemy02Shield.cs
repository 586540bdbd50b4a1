/*
 * Handles one shield plate of an Enemy02. A hit on the plate only plays a shield sound from the
 * parent's clips and never counts. Explode flings the plate loose as a physics body, and Restore
 * puts it back. Start records the parent and local pose that Restore returns to.
 */
using UnityEngine;

namespace Oblerio
{
    public class Enemy02Shield : MonoBehaviour, IHitHandler
    {
        Enemy02 enemy;
        AudioSource audio;

        Transform original_parent;
        Vector3 original_pos;
        Quaternion original_rot;
        Rigidbody rb=null;

        void Start()
        {
            original_parent = transform.parent;
            original_pos = transform.localPosition;
            original_rot = transform.localRotation;

            enemy = GetComponentInParent<Enemy02>();
            audio = GetComponentInParent<AudioSource>();
        }

        public bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int amount)
        {
            SoundManager.PlayRandom(audio, enemy.ShieldHits);
            return false;
        }

        public void Explode()
        {
            // Moves the plate to its parent's parent, or to the scene root, while keeping its
            // world pose, so it leaves the spinning body from where it is.
            if (original_parent.parent != null)
                transform.SetParent(original_parent.parent, true);
            else
                transform.parent = null;
            rb = gameObject.AddComponent<Rigidbody>();
            // Pushes the plate outward along its right axis with a random force between 1200 and
            // 2000, plus a random spin.
            rb.AddForce(transform.right * Random.Range(1200, 2000));
            rb.AddTorque(Random.Range(-90, 90), Random.Range(-90, 90), Random.Range(-90, 90));
        }

        public void Restore()
        {
            Destroy(rb);
            rb = null;
            transform.SetParent(original_parent,true);
            transform.localPosition = original_pos;
            transform.localRotation = original_rot;
        }
    }
}
