/*
 * A StaticPrefabSpawner for Config, with no members of its own.
 */
using UnityEngine;

namespace Oblerio
{
	public class ConfigSpawner : StaticPrefabSpawner<Config>
	{

	}
}
