/*
 * Contract for per-frame update and late-update calls, with an order and a gate.
 */
namespace TaldaRio.UI.UITypes
{
	public interface IUpdateHandler
	{
		void HandleUpdate();
		void HandleLateUpdate();
		int GetUpdateOrder();
		bool CanUpdate();
	}
}
