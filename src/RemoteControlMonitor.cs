/*
 * Reports this client to the remote controller and obeys its scene changes. On connection it sends
 * a ClientInfo message with the device model and app version, followed by the active scene name.
 * Each later scene load sends the new name again. A ChangeScene message loads the scene it names.
 */
using UnityEngine;
using System.Net.Sockets;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Oblerio
{
	public class RemoteControlMonitor : MonoBehaviour
	{
		RemoteControlConnection connection;
		TpsNetworkWriter writer = new TpsNetworkWriter();

		void Start()
		{
			connection = GetComponent<RemoteControlConnection>();
			connection.OnConnected += Connection_OnConnected;
			connection.MessageHandlers.Add(NetworkMessageType.ChangeScene, OnChangeScene);
		}

		void Connection_OnConnected()
		{
			// Writing the message type resets the shared writer, so each message starts from an
			// empty buffer.
			writer.Write(NetworkMessageType.ClientInfo);
			writer.Write(SystemInfo.deviceModel);
			writer.Write(Application.version);
			connection.Connection.Send(connection.Socket.ReliableChannelID, writer.ToArray());
			// Calls the scene-load handler directly so the scene already open is reported once the
			// connection exists.
			OnLevelWasLoaded();
		}

		void OnLevelWasLoaded()
		{
			// Reported only while a server is connected; a monitor loaded again gets this before its Start.
			if (connection == null || connection.Connection == null)
				return;
			writer.Write(NetworkMessageType.SceneLoaded);
			writer.Write(SceneManager.GetActiveScene().name);
			connection.Connection.Send(connection.Socket.ReliableChannelID, writer.ToArray());
		}

		void OnChangeScene(NetworkConnection connection, TpsNetworkReader reader, int channel_id, byte[] data)
		{
			// The level name is used as given, so an unknown name fails inside
			// SceneManager.LoadScene.
			var level = reader.ReadString();
			Debug.Log("RemoteControl | ChangeScene | " + level);
			SceneManager.LoadScene(level);
		}
	}
}
