/*
 * Declares two enumerations with no behavior: one of quality levels and one of object kinds.
 */
using UnityEngine;

namespace AmplifyMotion
{
	public enum Quality
	{
		Mobile,
		Standard,
		Standard_SM3,
		SoftEdge_SM3
	}

	public enum ObjectType
	{
		None,
		Solid,
		Skinned,
		Cloth,
		Particle
	}
}
