namespace TaldaRio
{
	/// <summary>
	/// Boot scene: it holds the persistent services of the game and, once started, travels to the login scene.
	/// </summary>
	public class EntryScene : Scene
	{
		public override SceneType GetSceneType()
		{
			return SceneType.Entry;
		}

		protected override bool HasMenuMetroButton()
		{
			return false;
		}

		protected override void OnStart()
		{
			base.OnStart();
			var loginSceneName = ProjectSettings.GetInstance().SceneSettings.LoginSceneName;
			TravelToScene(string.IsNullOrEmpty(loginSceneName) ? "LoginScene" : loginSceneName);
		}
	}
}
