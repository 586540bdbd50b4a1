/*
 * Level exit trigger. When the player enters, it switches the image to the second colour, pauses
 * the player, plays the exit sound and completes the game session.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{
    public class MissionExit : MonoBehaviour
    {
        public string NextLevel;
        public string SoundName;
        public Image Image;
        public Color Color1;
        public Color Color2;

        void Start()
        {
            Image.color = Color1;
        }

        void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player")) return;

            exit(other);
        }

        private void exit(Collider other)
        {
            Image.color = Color2;
            other.GetComponent<LocalPlayer>().Pause();
            SoundManager.Play(SoundName);
            FindObjectOfType<GameSession>().Complete();
        }
    }
}
