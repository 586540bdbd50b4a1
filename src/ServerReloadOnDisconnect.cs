/*
 * Reloads the active scene when the ServerConnection on this object loses a connection that had
 * succeeded at least once. Before reloading, it plays the AudioSource beep if one is present and
 * enabled.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Oblerio
{
    public class ServerReloadOnDisconnect : MonoBehaviour
    {
        bool is_connected;
        AudioSource beep_source;

        void Start()
        {
            beep_source = GetComponent<AudioSource>();

            ServerConnection connection = GetComponent<ServerConnection>();
            connection.OnConnected += Connection_OnConnected;
            connection.OnDisconnected += Connection_OnDisconnected;
        }
        
        void Connection_OnConnected()
        {
            is_connected = true;
        }

        void Connection_OnDisconnected()
        {
            // is_connected is never cleared, so disconnects before the first successful connect
            // are ignored and every later one reloads.
            if (is_connected)
            {
                if (beep_source != null && beep_source.enabled)
                {
                    beep_source.Play();
                }
                
                Debug.Log("ReloadOnDisconnect");
                Reload();
            }
        }

        void Reload()
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
    }
}
