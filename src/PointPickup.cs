/*
 * A distinct type over BasePickup, with no members of its own.
 */
namespace Oblerio
{
	public class PointPickup : BasePickup
	{
	}
}
