/*
 * Adds nothing to NetworkPickup; it only gives that base a distinct type.
 */
namespace Oblerio
{
	public class NetworkPointPickup : NetworkPickup
	{
	}
}
