namespace TaldaRio {
    /// <summary>
    /// Shouts every game has; the bank key is the lower-cased name.
    /// </summary>
    public enum CommonShouterKeys {
        ButtonClick,
        BackgroundMusic,
        BackgroundMusicGame,
        GameBackground,
        LobbyBackground,
        LoginLobbyBackground,
        QuizSuccess,
        QuizFailure,
        Welcome,
        WelcomeGame
    }
}
