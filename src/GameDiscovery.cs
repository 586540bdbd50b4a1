using System;
using System.Collections.Generic;
using UnityEngine;

namespace Oblerio
{
	/// <summary>
	/// The open games heard on the LAN, keyed by IP.
	/// </summary>
	public class GameDiscovery : MonoBehaviour
	{
		public class OpenGame
		{
			public string IP;
			public string Name;
		}

		public Dictionary<string, OpenGame> OpenGames = new Dictionary<string, OpenGame>();

		public event Action<OpenGame> GameCreated;
		public event Action<OpenGame> GameRemoved;
	}
}
