// Stand-in for the Unity engine: UnityEngine.Behaviour, a component that can be enabled and disabled.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool enabledSelf = true;

		public bool enabled
		{
			get { return enabledSelf; }
			set
			{
				if (enabledSelf == value)
					return;
				enabledSelf = value;
				if (this is MonoBehaviour script)
					PlayerLoop.RefreshLife(script);
			}
		}

		public bool isActiveAndEnabled => enabledSelf && gameObject.activeInHierarchy;
	}
}
