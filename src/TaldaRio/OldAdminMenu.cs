namespace TaldaRio
{
	/// The old admin menu (Prefabs/Admin/OldAdminMenu): its close and the admin switches (SmartFox debug, admin server, remote log).
	/// While it shows no other container takes touches (WidgetContainer.InputBlocked), so it takes its own
	public class OldAdminMenu : WidgetContainer
	{
		protected override void OnAwake()
		{
			base.OnAwake();
			GetChildButton("ButtonClose").OnTouched = b => gameClient.ToggleAdminMenu();
			GetChildButton("ButtonSFSDebug").OnTouched = b => gameClient.AdminToggleSFSDebug();
			GetChildButton("ButtonStartAdminServer").OnTouched = b => gameClient.StartAdminServer();
			GetChildButton("ButtonStopAdminServer").OnTouched = b => gameClient.StopAdminServer();
			GetChildButton("ButtonRemoteLog").OnTouched = b => gameClient.ToggleRemoteLog();
		}

		public override bool CheckInputs()
		{
			return true;
		}
	}
}
