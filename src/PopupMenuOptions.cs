/*
 * Builds the options menu as a grid of widgets described by the "elements" array in the
 * metro_properties_v2 global settings. On start it measures the horizontal step between the
 * PosFirst and PosSecond markers and calls InitButtons. InitButtons counts the grid cells taken by
 * the elements that pass a platform, scene and admin filter, and divides that count by the
 * configured row count to get the row width. It then places widgets left to right and wraps to a
 * new row when that width is reached. GetNumSpaces and the layout loop use the same filter, so a
 * change to one must be copied to the other. Closing saves user settings before the base close.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio;

public class PopupMenuOptions : Popup
{
    public GameObject MenuOptionWidget;
    private const string METRO_PROPERTIES = "metro_properties_v2";

    /// <summary>
    /// posFirst is where the first widget sits and the x each new row restarts at; offsetX is the
    /// distance between two single-column widgets.
    /// </summary>
    private Vector3 posFirst;
    private float offsetX;

    protected override void OnStart () {
        base.OnStart();
        
        posFirst = GetChildGameObject("PosFirst").transform.localPosition;
        Vector3 posSecond = GetChildGameObject("PosSecond").transform.localPosition;
        offsetX = posSecond.x - posFirst.x;

        InitButtons();

        // Runs after the widgets are created in InitButtons.
        UpdateSortingOrder();
    }

    /// <summary>
    /// Gets number of spaces to be shown.
    /// </summary>
    /// <returns> Number of spaces.</returns>
    /// <param name="metroContent">List of buttons to be shown.</param>
    private int GetNumSpaces(ArrayList metroContent)
    {
        // Each element that passes the filter adds column_size × row_size cells, both defaulting
        // to 1; for example, elements sized 2×1, 1×1 and 1×1 give 4.
        int numSpaces = 0;
        for (int i = 0; i < metroContent.Count; i++)
        {
            var element = metroContent[i] as Hashtable;
            string platform = element.GetString("platform", "all");
            string scene = element.GetString("scene", "all");
            bool admin = element.GetBool("admin", false);

            // Keeps an element only if it targets all platforms or mobile, its scene is "all" or
            // matches the current lobby or game scene, and it is not admin-only unless the player
            // is an admin.
            if (platform == "all" || platform == "mobile")
            {
                if (scene == "all"
                    || (Node.CurrentScene.IsLobby && scene == "lobby")
                    || (Node.CurrentScene.IsGame && scene == "game"))
                {
                    if (!admin || (gameClient.IsPlayerAdmin()))
                    {
                        numSpaces += element.GetInt("column_size", 1) * element.GetInt("row_size", 1);
                    }
                }
            }
        }

        return numSpaces;
    }

    /// <summary>
    /// Inits the buttons.
    /// </summary>
    private void InitButtons()
    {
        var version = GameController.GetGlobalInt("version", 1, METRO_PROPERTIES);
        
        // height is the number of rows, 3 when not configured.
        int ItemsHeight = GameController.GetGlobalInt("height", 3, METRO_PROPERTIES);
        var metroContent = GameController.GetGlobalArray("elements", null,METRO_PROPERTIES);

        // With no configuration the method returns before the admin button is set up, so the menu
        // shows no option widgets.
        if (metroContent == null || metroContent.Count == 0)
        {
            Debug.LogError("No se han encontrado las propiedades en el admin para: "+ METRO_PROPERTIES);
            return;
        }

        // totalButtons is the number of columns per row: 7 cells over 3 rows gives ceil(7 / 3) =
        // 3.
        var totalButtons = Mathf.CeilToInt(GetNumSpaces(metroContent) / (float)ItemsHeight);
        
        // show the admin menu button only when it is allowed
        var buttonAdmin = GetChildButton("ButtonAdminMenu");

        if (buttonAdmin != null)
        {
            var toActive = AdminMenu.CanShowMenuButton();
            buttonAdmin.SetActive(toActive);
            if (toActive)
            {
                buttonAdmin.OnTouched = x =>
                {
                    AdminMenu.Open();
                    Close();
                };
            }
        }
        
        // With posFirst.y = 150 and 3 rows, moveY = 300 / 2 = 150, so the rows sit at y = 150, 0
        // and -150.
        var moveY = Mathf.Abs(posFirst.y * 2) / (ItemsHeight - 1);
        var position = posFirst;
        var content = GetChildGameObject("ItemsVirtualPosition/Content");
        var widgetCounter = 0;

        for (int i = 0; i < metroContent.Count; i++)
        {
            var element = metroContent[i] as Hashtable;
            string platform = element.GetString("platform", "all");
            string scene = element.GetString("scene", "all");
            bool admin = element.GetBool("admin", false);

            if (platform == "all" || platform == "mobile")
            {
                if (scene == "all"
                    || (Node.CurrentScene.IsLobby && scene == "lobby")
                    || (Node.CurrentScene.IsGame && scene == "game"))
                {
                    if (!admin || gameClient.IsPlayerAdmin())
                    {
                        var widget = InstantiateObject(MenuOptionWidget,content.transform);
                        widget.GetComponent<MenuOptionWidget>().Init(this, element, version, offsetX);

                        int columnSize = element.GetInt("column_size", 1);
                        int rowSize = element.GetInt("row_size", 1);
                        // A wide widget is centred across its columns: with offsetX = 100 and
                        // columnSize 2, x moves +50, the widget is placed, then x moves 150 more,
                        // 200 in all.
                        position.x += offsetX * 0.5f * (columnSize - 1);
                        widget.transform.localPosition = new Vector3(position.x, position.y);
                        position.x += (offsetX + offsetX * 0.5f * (columnSize - 1));

                        // The counter adds columns, not widgets; row_size only affects the count
                        // above, not placement.
                        widgetCounter += columnSize;
                        if (widgetCounter >= totalButtons)
                        {
                            widgetCounter = 0;
                            position.x = posFirst.x;
                            position.y -= moveY;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Overrides popup close to save user settings.
    /// </summary>
    public override void Close()
	{
        // Settings are saved before the base close runs.
        GameClient.SaveUserSettings(null);
        base.Close();
	}
}
