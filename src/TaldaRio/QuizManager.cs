namespace TaldaRio
{
    /// <summary>
    /// The lobby's quiz mini game.
    /// </summary>
    public class QuizManager : Singleton<QuizManager, SingletonNoFeatures>
    {
        /// <summary>
        /// Lets the current scene show the quiz.
        /// </summary>
        public void InitQuiz()
        {
            var scene = GameController.GetCurrentScene();
            if (scene != null)
                scene.OnQuizzUpdated();
        }
    }
}
