/*
 * Declares no members, so implementing it requires nothing.
 */
namespace TaldaRio.UI.UITypes
{
	public interface IAnimationManager
	{
	}
}
