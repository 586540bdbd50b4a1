using UnityEngine;

/// <summary>
/// Holds three process-wide static values: a rotation, a main cube reference and a time scale.
/// </summary>
public static class SENBDLGlobal 
{
	public static Quaternion sphereOfCubesRotation;
	public static SENBDLMainCube mainCube;
	public static float timeScale;
}
