/*
 * A StaticPrefabSpawner bound to SoundManager that adds no members of its own.
 */
using UnityEngine;

namespace Oblerio
{
	public class SoundManagerSpawner : StaticPrefabSpawner<SoundManager>
	{
		
	}
}
