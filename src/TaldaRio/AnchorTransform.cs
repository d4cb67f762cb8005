using UnityEngine;

namespace TaldaRio
{
	/// Marks a transform that other widgets are laid out against
	public class AnchorTransform : MonoBehaviour
	{
	}
}
