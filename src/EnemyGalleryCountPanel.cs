using UnityEngine;

namespace Oblerio
{
    /// <summary>
    /// Empty panel component.
    /// </summary>
    public class EnemyGalleryCountPanel : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {

        }
    }
}
