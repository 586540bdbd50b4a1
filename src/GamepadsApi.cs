using UnityEngine;
using SimpleJSON;

namespace Oblerio
{
    public class GamepadsApi : MonoBehaviour
    {
        private static GamepadsApi Instance;

        ServerApi api;

        void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;

            api = GetComponent<ServerApi>();
        }

        public static void UploadMapping()
        {
        }
    }
}
