/*
 * Contract for objects that take input: a handling call and an order.
 */
namespace TaldaRio.UI.UITypes
{
	public interface IInputHandler
	{
		bool HandleInput(InputData inputData);
		int GetInputOrder();
	}
}
