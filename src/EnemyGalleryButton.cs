/*
 * Base for gallery buttons that respond to being shot: any hit, whatever its source, calls
 * OnClick, and ApplyHit returns false. Start finds the parent gallery spawner and the button's
 * background image for subclasses.
 */
using UnityEngine;

namespace Oblerio
{
    public abstract class EnemyGalleryButton : MonoBehaviour, IHitHandler
    {
        public bool IsDefault;

        protected EnemyGallerySpawner Spawner;

        [HideInInspector]
        public UnityEngine.UI.Image Background;

        protected virtual void Start()
        {
            Spawner = GetComponentInParent<EnemyGallerySpawner>();
            Background = GetComponent<UnityEngine.UI.Image>();
        }

        protected abstract void OnClick();

        public bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int amount)
        {
            OnClick();

            return false;
        }
    }
}
