using Oblerio;
using RemoteControl;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Remote control against the remote-control server stand-in.</summary>
public class RemoteControlTests : World
{
	[Fact]
	public void TheServerHearsTheDeviceAndSwitchesItsScene()
	{
		Host.RegisterScene("Menu", () => Make<Camera>("MenuCamera"));
		Scene(() => Make<RemoteControlConnection>("RemoteControl").gameObject.AddComponent<RemoteControlMonitor>());
		// A scene loaded while no server is connected is not reported.
		Host.Step();
		SceneManager.LoadScene("Menu");
		Host.Step();
		var server = new RemoteControlServer();
		Assert.True(server.Start(RemoteControlServer.DefaultPort));
		StepUntil(() => { server.Poll(); return server.Log.Count == 3; });
		Assert.Equal(new[] { "1 | connected", "1 | ClientInfo | Desktop stand-in | 1.0", "1 | SceneLoaded | Menu" }, server.Log);

		server.SendChangeScene("Menu");
		StepUntil(() => { server.Poll(); return server.Log.Count == 5; });
		Assert.Equal(new[] { "1 | sent ChangeScene | Menu", "1 | SceneLoaded | Menu" }, server.Log.GetRange(3, 2));
		Assert.Equal("Menu", SceneManager.GetActiveScene().name);
		Assert.Contains("RemoteControl | ChangeScene | Menu", Log);
		Assert.NotNull(Object.FindObjectOfType<Camera>());
		Assert.NotNull(Object.FindObjectOfType<RemoteControlMonitor>());

		// Loading the scene that holds the remote-control object again: the kept monitor reports it, the new one throws nothing.
		server.SendChangeScene("Test");
		StepUntil(() => { server.Poll(); return server.Log.Count == 7; });
		Assert.Equal(new[] { "1 | sent ChangeScene | Test", "1 | SceneLoaded | Test" }, server.Log.GetRange(5, 2));

		server.Send(NetworkMessageType.StartMatch, "");
		StepUntil(() => Log.Contains("RemoteControl | MessageHandler not defined | StartMatch"));

		// A handler gets the message's own bytes: type and an empty string.
		byte[] got = null;
		Object.FindObjectOfType<RemoteControlConnection>().MessageHandlers.Add(NetworkMessageType.StopMatch, (c, reader, channel, data) => got = data);
		server.Send(NetworkMessageType.StopMatch, "");
		StepUntil(() => { server.Poll(); return got != null; });
		Assert.Equal(new byte[] { (byte)NetworkMessageType.StopMatch, 0, 0 }, got);
	}
}
