namespace TaldaRio.Settings
{
    /// <summary>
    /// Progress of the lobby tutorial, a user setting (saved with GameClient.SaveUserSettings).
    /// </summary>
    public static class TutorialUserSettings
    {
        private const string STEP_KEY = "tutorial.step";

        public static int Step
        {
            get { return DefaultUserSettingsManager.GetInstance().GetInt(STEP_KEY, 0); }
            set { DefaultUserSettingsManager.GetInstance().SetInt(STEP_KEY, value); }
        }
    }
}
