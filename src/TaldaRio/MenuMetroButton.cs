using TaldaRio.Extensions;
using TaldaRio.UI.Extensions;

namespace TaldaRio
{
	/// The corner button that opens the options menu (PopupMenuOptions)
	public class MenuMetroButton : Button
	{
		protected override void OnAwake()
		{
			base.OnAwake();
			OnTouched += button => CurrentScene.OpenPopupUnique<PopupMenuOptions>();
		}

		/// Keeps the button above the corner menu sorting order of the scene it is in
		public void UpdateMinSortingOrder()
		{
			var scene = GetComponentInParent<Scene>();
			if (scene == null)
			{
				return;
			}
			var lowest = this.GetLowestSortingOrderInChildren();
			if (lowest < scene.CornerMenuBaseSortlingLayer)
			{
				gameObject.IncSortingOrderRecursively(scene.CornerMenuBaseSortlingLayer - lowest);
			}
		}
	}
}
