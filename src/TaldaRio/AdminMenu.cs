namespace TaldaRio
{
	/// The admin menu (Prefabs/Admin/OldAdminMenu) that admin players can open from the options menu
	public static class AdminMenu
	{
		/// While it is open the game takes no touches
		public static bool IsShowing()
		{
			return GameClient.EnableAdminMenu;
		}

		public static bool CanShowMenuButton()
		{
			return GameClient.Instance != null && GameClient.Instance.IsPlayerAdmin();
		}

		public static void Open()
		{
			GameClient.EnableAdminMenu = true;
		}
	}
}
