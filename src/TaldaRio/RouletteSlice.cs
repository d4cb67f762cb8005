namespace TaldaRio
{
	/// One slice of a roulette wheel; slices sit round the wheel in the order of the wheel's children
	public class RouletteSlice : Node
	{
	}
}
