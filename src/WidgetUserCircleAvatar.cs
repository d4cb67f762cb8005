/// <summary>
/// Shows a user's avatar by loading a medium-size remote avatar into the child
/// SpriteRemoteUserAvatar for a given user id, and at start for the local player when enabled. The
/// default placeholder child is hidden only after a load reports success, so it stays visible while
/// loading and after a failure.
/// </summary>
public class WidgetUserCircleAvatar : TaldaRio.Node
{
    public bool UseLocalPlayerAvatar;

    protected override void OnStart()
    {
        base.OnStart();
        if(UseLocalPlayerAvatar)
        {
            Init(gameClient.GetPlayerTalsavikId());
        }
    }

    public void Init(long userId)
    {
        // If the child or its AvatarRemoteSprite component is absent, Init does nothing.
        UnityEngine.GameObject mySpriteRemoteUserAvatar = GetChildGameObject("SpriteRemoteUserAvatar");
        if (mySpriteRemoteUserAvatar)
        {
            TaldaRio.AvatarRemoteSprite myAvatarSprite = mySpriteRemoteUserAvatar.GetComponent<TaldaRio.AvatarRemoteSprite>();
            if (myAvatarSprite != null)
            {
                myAvatarSprite.SetAvatarSprite(userId, TaldaRio.AvatarRemoteSprite.AvatarType.MediumAvatar, 
                    (bool success) =>
                {
                        if (success == true)
                        {
                            UnityEngine.GameObject defaultAvatar = GetChildGameObject("DefaultUserAvatar");
                            if (defaultAvatar)
                            {
                                defaultAvatar.SetActive(false);
                            }
                        }
                });
            }
        }
    }
}
