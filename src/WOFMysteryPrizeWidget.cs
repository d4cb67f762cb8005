/*
 * Places a mystery prize marker either on a tile or back at its initial spot under the parent
 * board. Tile.SetPrize decides the link, and Move reparents the marker to match. Collect, unless
 * simulated, collects the prize and clears the link on both sides.
 */
using TaldaRio;
using TaldaRio.UI.UITypes;
using UnityEngine;

public class WOFMysteryPrizeWidget : TaldaRio.Node
{
	public WOFBoardTile Tile { get; private set; }
	public WOFMysteryPrize Prize { get; private set; }
	public bool IsValid { get { return Tile != null && Prize != null && Prize.IsValid; } }

	private WOFBoard board;

	protected override void OnAwake()
	{
		base.OnAwake();
		// Taken from the parents at Awake; Move uses it whenever there is no tile to sit on.
		board = GetComponentInParent<WOFBoard>();
	}

	public void SetPrize(WOFMysteryPrize prize)
	{
		Prize = prize;
	}

	public void SetTile(WOFBoardTile tile)
	{
		Tile = tile;
	}

	public void Move(bool toTile)
	{
		if (toTile && Tile != null)
		{
			transform.parent = Tile.transform;
			transform.localPosition = new Vector3(0, -10, 0);
		}
		else
		{
			transform.parent = board.transform;
			transform.localPosition = InitialPosition;
		}
		// Local rotation and scale are reset after reparenting, so the marker follows its new
		// parent's orientation.
		transform.localRotation = Quaternion.Euler(0,0,0);
		transform.localScale = InitialScale;
	}

	public void ResetPrize()
	{
		SetTile(null);
		Move(false);
		SetPrize(null);
	}

	public void Collect(bool simulated = false)
	{
		if (IsValid)
		{
			// A simulated collect changes no state and only shows the message.
			if (!simulated)
			{
				Prize.Collect();
				Tile.SetPrize(null);
				ResetPrize();
			}
			ShowErrorMessage("MystertyPrize collected! Show proper animation!", PopupError.FeedbackType.Neutral);
		}
	}
}
