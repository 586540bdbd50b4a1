/*
 * A StaticPrefabSpawner bound to FpsCounter that adds no members of its own.
 */
using UnityEngine;

namespace Oblerio
{
	public class FpsCounterSpawner : StaticPrefabSpawner<FpsCounter>
	{

	}

}
