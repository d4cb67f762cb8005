namespace TaldaRio
{
    public class LoginSceneLoader : EntryScene
    {

    }
}
