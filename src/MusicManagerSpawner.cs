/*
 * A StaticPrefabSpawner bound to MusicManager that adds no members of its own.
 */
using UnityEngine;

namespace Oblerio
{
	public class MusicManagerSpawner : StaticPrefabSpawner<MusicManager>
	{
		
	}
}
