namespace TaldaRio
{
	/// A text widget (its text lives in the tk2dTextMesh on the same object)
	public class Label : Widget
	{
	}
}
