/*
 * Shows a loading popup that the player cannot close by touch, with a main label and an optional
 * second message. On awake it marks the current scene as having a loading popup open, and on death
 * it sets that flag from IsLoadingShown. Text is set directly or through locale keys.
 */
using TaldaRio;

public class PopupLoading : Popup
{
    private tk2dTextMesh labelText;
    private tk2dTextMesh labelOptionalMessage;
    
    protected override void OnAwake()
    {
        base.OnAwake();
        
        this.labelText = this.GetChildLabel("LabelText");
        this.labelOptionalMessage = this.GetChildLabel("LabelOptionalMessage");
        
        // Para que no cierre el popup con los toques.
        this.Closable = false; 
        
        if (Node.CurrentScene != null) {
            Node.CurrentScene.IsLoadingPopupOpen = true;
        }
    }
    
    protected override void OnDie() {
        base.OnDie();
        
        if (Node.CurrentScene != null) {
            // The flag takes what IsLoadingShown reports rather than a plain false.
            Node.CurrentScene.IsLoadingPopupOpen = this.IsLoadingShown();
        }
    }
    
    public void SetText(string text, string optionalMessage = null)
    {
        this.labelText.text = text;
        SetOptionalMessage(optionalMessage);
    }
    
    public void SetTextLocale(string key, string optionalKey = null)
    {
        // An empty or null optional key passes null, which leaves the optional label unchanged.
        SetText(
            Locales.GetInstance().Get(key), 
            !string.IsNullOrEmpty(optionalKey) ? Locales.GetInstance().Get(optionalKey) : null
        );
    }
    public void SetDim(bool applyDim)
    {
        this.applyDim = applyDim;
    }
    public void SetOptionalMessage(string text)
    {
        // Null or empty keeps the old text, so SetText("a") after SetText("a", "b") still shows
        // "b".
        if (!string.IsNullOrEmpty(text)) {
            this.labelOptionalMessage.text = text;
        }
    }
}
