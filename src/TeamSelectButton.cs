/*
 * Marks a selectable option in the world with a team id and a label whose color shows the
 * highlight.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{
    public class TeamSelectButton : MonoBehaviour
    {
        public RoomObjectID TeamID;
        public Text Text;

        
        void Start()
        {

        }
    }
}
