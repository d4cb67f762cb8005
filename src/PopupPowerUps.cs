using System.Collections.Generic;
using System.Linq;
using TaldaRio;
using UnityEngine;

/// <summary>
/// Shop of the coin and experience multipliers: one row per item, each with its buy button.
/// </summary>
public class PopupPowerUps : Popup
{
	public GameObject PowerUpWidget;

	protected override void OnAwake()
	{
		base.OnAwake();
		GetChildButton("ButtonClose").OnTouched = _ => Close();
	}

	/// <param name="items">Zone ("coins" or "exp") and item of each power-up.</param>
	public void Init(List<Pair<string, Item>> items)
	{
		var list = GetChildTransform("VirtualListPowerUps");
		foreach (var item in items.Select(pair => pair.Second).OrderBy(powerUp => powerUp, Item.PowerUpPreferedSort()))
		{
			var row = InstantiateObject(PowerUpWidget, list).GetComponent<Node>();
			row.GetChildLabel("LabelTitle").text = item.Title;
			row.GetChildLabel("LabelDescription").text = item.Description;
			var price = item.GetBestCurrency(gameClient.Player.UserVariables, CurrencyType.Coins);
			var buttonBuy = row.GetChildButton("ButtonBuy");
			buttonBuy.SetPrice(price);
			buttonBuy.OnTouched = _ =>
			{
				gameClient.RequestStoreBuy(item, price.First);
				Close();
			};
		}
		list.GetComponent<GridLayout>().Layout();
	}
}
