/*
 * Runs one stage of the lobby tutorial, chosen on awake from TutorialUserSettings.Step: stage 0
 * covers top-bar items, stage 1 the middle play buttons and stage 2 the bottom buttons. Init
 * highlights the stage's first object by moving it onto the "System popups" sorting layer, and
 * puts the arrow sprite and message label on that stage's first markers. Each touch restores the
 * current object's layer and moves the highlight, arrow and label to the next object; once the
 * list is used up, the popup closes. The first touch also writes the next stage into
 * TutorialUserSettings, and Close restores the layer and saves user settings. Init must run after
 * OnAwake, because it reads the list built there.
 */
using TaldaRio.Extensions;
using TaldaRio.Settings;
using TaldaRio.UI.UITypes;
using UnityEngine;

/// @ingroup Popup
/// <summary>
/// Popup used to show the lobby tutorial.
/// </summary>
namespace TaldaRio
{
    public class PopupLobbyTutorial : Popup
    {
        /// <summary>
        /// Entries can be null when a lookup finds nothing; highlighting and layer restoring skip
        /// nulls.
        /// </summary>
        protected GameObject[] objectsToHighlight;
        protected GameObject highlightedObject;
        protected InfoType type;
        protected Transform arrow;
        protected tk2dTextMesh message;

        /// <summary>
        /// Indexed by the position of the highlighted object in the stage, so each array needs at
        /// least as many entries as that stage has objects.
        /// </summary>
        [Header("Arrow Positions")]
        public GameObject[] ArrowTopBarPositions;
        public GameObject[] ArrowMiddleButtonsPositions;
        public GameObject[] ArrowBottomButtonsPositions;

        [Header("Label Positions")]
        public GameObject[] LabelTopBarPositions;
        public GameObject[] LabelMiddleButtonsPositions;
        public GameObject[] LabelBottomButtonsPositions;

        /// <summary>
        /// Ensures the tutorial step is written only once per popup.
        /// </summary>
        private bool posted;
        /// <summary>
        /// Taken from the first highlighted object, or left as "UI" if that object is null; every
        /// highlighted object is restored to this one layer.
        /// </summary>
        private string initialSortingLayer = "UI";

        public enum InfoType { TopBar, MiddleButtons, BottomButtons };
        /// <summary>
        /// Index of the next object to show; Init shows index 0 using the key suffix "1".
        /// </summary>
        protected int step = 1;

        protected override void OnAwake()
        {
            base.OnAwake();
            // Any Step value other than 0, 1 or 2 leaves objectsToHighlight and type unset.
            InitializeObjectsToHighlight(TutorialUserSettings.Step);
        }

        public void Init()
        {
            Closable = false;

            // Init needs at least one entry in the list.
            highlightedObject = objectsToHighlight[0];

            if (highlightedObject != null)
            {
                initialSortingLayer = highlightedObject.GetSortingLayer();
            }

            HighlightObject(highlightedObject);

            arrow = GetChildTransform("ArrowSprite");
            message = GetChildLabel("MessageLabel");

            var arrowSpite = arrow.GetComponent<tk2dBaseSprite>();
            arrow.GetComponent<tk2dBaseSprite>().SetSprite("arrow");
            arrowSpite.scale = new Vector3(1.5f, 1.5f, 1.5f);

            // The key is the stage digit followed by step, so a top-bar stage with step 1 reads
            // "PopupLobbyTutorial.Step01".
            switch (type)
            {
                case InfoType.TopBar:
                    arrow.parent = ArrowTopBarPositions[0].transform;
                    message.text = Locales.GetInstance().Get("PopupLobbyTutorial.Step0" + step);
                    message.transform.SetParent(LabelTopBarPositions[0].transform);
                    break;
                case InfoType.MiddleButtons:
                    arrow.parent = ArrowMiddleButtonsPositions[0].transform;
                    message.text = Locales.GetInstance().Get("PopupLobbyTutorial.Step1" + step);
                    message.transform.SetParent(LabelMiddleButtonsPositions[0].transform);
                    break;
                case InfoType.BottomButtons:
                    arrow.parent = ArrowBottomButtonsPositions[0].transform;
                    message.text = Locales.GetInstance().Get("PopupLobbyTutorial.Step2" + step);
                    message.transform.SetParent(LabelBottomButtonsPositions[0].transform);
                    break;
            }

            // Resetting local transforms places the arrow and label exactly on the markers they
            // were just parented to.
            arrow.localPosition = Vector3.zero;
            arrow.localEulerAngles = Vector3.zero;
            message.transform.localPosition = Vector2.zero;

        }

        protected override void OnTouchBegan(InputData input)
        {
            base.OnTouchBegan(input);

            if (!posted)
            {
                // Each stage records the next one, so leaving the tutorial before the stage ends
                // still counts it as done.
                switch (type)
                {
                    case InfoType.TopBar:
                        TutorialUserSettings.Step = 1;
                        break;
                    case InfoType.MiddleButtons:
                        TutorialUserSettings.Step = 2;
                        break;
                    case InfoType.BottomButtons:
                        TutorialUserSettings.Step = 3;
                        break;
                }

                posted = true;
            }

            // Every touch advances, the first one included.
            NextStep();
        }

        protected virtual bool ShouldClosePopup()
        {
            return false;
        }

        protected virtual void InitializeObjectsToHighlight(int tutorialStep)
        {
            switch (tutorialStep)
            {
                case 0:
                    GameObject widgetUserCircleAvatar = GetGameObject("UserInfo/WidgetUserCircleAvatar");
                    GameObject lobbyInfoBarMoneyIcon = GetGameObject("LobbyInfoBar/EconomyInfo");
                    GameObject buttonDailyOffer = GetGameObject("NewLobbyWidget/DailyButtons");
                    objectsToHighlight = new[] { widgetUserCircleAvatar, lobbyInfoBarMoneyIcon, buttonDailyOffer };
                    type = InfoType.TopBar;
                    break;

                case 1:
                    // Without ButtonPlayNow the mode button group is the only object, so the first
                    // touch closes this stage.
                    GameObject buttonPlayNow = GetGameObject("ButtonPlayNow");
                    if (buttonPlayNow != null)
                    {
                        GameObject buttonCreateGame = GetGameObject("ButtonCreateGame");
                        objectsToHighlight = new[] { buttonPlayNow, buttonCreateGame };
                    }
                    else
                    {
                        GameObject modeButtonGroup = GetGameObject("ModeButtonGroup");
                        objectsToHighlight = new[] { modeButtonGroup };
                    }

                    type = InfoType.MiddleButtons;
                    break;

                case 2:
                    GameObject myMiniGameWidget = GetGameObject("MiniGameViewBounds");
                    GameObject buttonBuyCoins = GetGameObject("NewLobbyWidget/ButtonBuyCoins");
                    GameObject buttonBuyTickets = GetGameObject("NewLobbyWidget/ButtonDailyOffer");
                    GameObject buttonShowMoreGames = GetGameObject("MenuMetroButton(Clone)");
                    objectsToHighlight = new[] { myMiniGameWidget, buttonBuyCoins, buttonBuyTickets, buttonShowMoreGames };
                    type = InfoType.BottomButtons;
                    break;
            }
        }

        private void HighlightObject(GameObject _highlightedObj)
        {
            highlightedObject = _highlightedObj;
            if (highlightedObject != null)
            {
                // Applied recursively, so the object's children move onto the popup layer with it.
                highlightedObject.SetSortingLayerRecursively("System popups");
            }
        }

        public override void Close()
        {
            // The base close runs first, then the layer is restored and settings are saved.
            base.Close();
            if (highlightedObject != null)
            {
                highlightedObject.SetSortingLayerRecursively(initialSortingLayer);
            }

            GameClient.SaveUserSettings(null);
        }

        public override void IntroTween()
        {
            var fadeIn = new NodeActionFadeIn(0.5f, new Interpolator.Fade());
            RunAction(fadeIn);
        }

        public override void OutroTween()
        {
            var fadeOut = new NodeActionFadeOut(0.5f, new Interpolator.Fade());
            var callback = new NodeActionInvoke(() =>
            {
                if (OnPreDestroy != null)
                {
                    OnPreDestroy.Invoke(this);
                }
            });
            var destroy = new NodeActionInvoke(() => Destroy(gameObject));

            var seq = new NodeActionSequence(fadeOut, callback, destroy);
            if (!RunAction(seq))
            {
                if (OnPreDestroy != null)
                {
                    OnPreDestroy.Invoke(this);
                }
                Utils.Destroy(gameObject, 0);
            }
        }

        private void NextStep()
        {
            // For a top bar with 3 objects, Init shows index 0, two touches show indexes 1 and 2
            // (step becomes 3), and the next touch closes the popup.
            if (step < objectsToHighlight.Length)
            {
                var arrowSprite = arrow.GetComponent<tk2dBaseSprite>();
                arrow.GetComponent<tk2dBaseSprite>().SetSprite("arrow");
                arrowSprite.scale = new Vector3(1.5f, 1.5f, 1.5f);

                switch (type)
                {
                    case InfoType.TopBar:

                        // The third top-bar marker uses a double arrow at 3× scale.
                        if (step == 2)
                        {
                            arrowSprite.SetSprite("double_arrow");
                            arrowSprite.scale = new Vector3(3f, 3f, 3f);
                        }

                        arrow.parent = ArrowTopBarPositions[step].transform;
                        message.text = Locales.GetInstance().Get("PopupLobbyTutorial.Step0" + (step + 1));
                        message.transform.SetParent(LabelTopBarPositions[step].transform);
                        break;
                    case InfoType.MiddleButtons:
                        arrow.parent = ArrowMiddleButtonsPositions[step].transform;
                        message.text = Locales.GetInstance().Get("PopupLobbyTutorial.Step1" + (step + 1));
                        message.transform.SetParent(LabelMiddleButtonsPositions[step].transform);
                        break;
                    case InfoType.BottomButtons:
                        arrow.parent = ArrowBottomButtonsPositions[step].transform;
                        message.text = Locales.GetInstance().Get("PopupLobbyTutorial.Step2" + (step + 1));
                        message.transform.SetParent(LabelBottomButtonsPositions[step].transform);
                        break;
                }
                arrow.localPosition = Vector3.zero;
                arrow.localEulerAngles = Vector3.zero;
                message.transform.localPosition = Vector2.zero;

                // The previous object goes back to its layer before the next one is lifted.
                if (highlightedObject != null)
                {
                    highlightedObject.SetSortingLayerRecursively(initialSortingLayer);
                }

                highlightedObject = objectsToHighlight[step];
                HighlightObject(highlightedObject);
                step++;
            }
            else
            {
                Close();
            }
        }

        private void OnDisable()
        {
            // While the popup is disabled the object returns to its layer; OnEnable lifts it
            // again.
            if (highlightedObject != null)
            {
                highlightedObject.SetSortingLayerRecursively(initialSortingLayer);
            }
        }

        /// <summary>
        /// Declared with new, so it hides rather than overrides the base OnEnable.
        /// </summary>
        private new void OnEnable()
        {
            HighlightObject(highlightedObject);
        }

        public override bool AffectsMiniGame()
        {
            return false;
        }
    }
}
