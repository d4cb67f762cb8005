namespace TaldaRio
{
	/// <summary>
	/// Boot scene: it holds the persistent services of the game, loads the global properties, finishes the client's
	/// initial setup (initial bundle configuration, game modes) and travels to the login scene.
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
			GameController.Instance.Connection.TryRequestGlobalProperties(FinishInitialSetup, FinishInitialSetup, false);
		}

		private void FinishInitialSetup()
		{
			gameClient.OnInitialBundleDownloaded(GameClient.GetMasterBundle(GameClient.BUNDLE_INITIAL_MASTER_BUNDLE_NAME));
			gameClient.OnInitialSetupFinished();
			var loginSceneName = ProjectSettings.GetInstance().SceneSettings.LoginSceneName;
			TravelToScene(string.IsNullOrEmpty(loginSceneName) ? "LoginScene" : loginSceneName);
		}
	}
}
