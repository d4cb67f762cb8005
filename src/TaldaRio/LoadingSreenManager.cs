namespace TaldaRio
{
	/// <summary>
	/// Loading screen a scene instantiates from its LoadingScreenTemplate: it covers the scene until the travel to the
	/// scene has finished.
	/// </summary>
	public class LoadingSreenManager : Node
	{
		private void Update()
		{
			var scene = CurrentScene;
			if (scene != null && scene.IsSceneReady)
			{
				Utils.Destroy(gameObject);
			}
		}
	}
}
