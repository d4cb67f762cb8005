/*
 * Represents one letter cell on a board, holding a displayed character, a base character, a solid
 * flag and an optional prize widget, and draws them on a child label and background sprite.
 * Changes to the base character or the solid state only mark a flip as pending. The flip then runs
 * in the next LateUpdate and swaps the visuals halfway through a rotation. Init must run before
 * Start, because OnStart reads its colors from Board. ResetTile returns the tile to a solid,
 * empty, unplaced state with no prize.
 */
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.UI.UITypes;
using System;
using UnityEngine;
using Random = System.Random;

public class WOFBoardTile : Widget
{
	public int TileId { get; private set; }
	public String Character { get; private set; }
	public String BasicCharacter { get; private set; }

	public bool IsSolid { get; private set; }
	/// <summary>
	/// A tile counts as solution when its base character is a space or when it is not solid.
	/// </summary>
	public bool IsSolution { get { return BasicCharacter.Equals(" ") || !IsSolid; } }
	public bool IsFake { get; private set; }

	public WOFMysteryPrizeWidget MysteryPrize { get; private set; }
	public WOFBoard Board { get; private set; }

	private Color solidColor;
	private bool animationPending = false; // animation should be played in next LateUpdate, so board update be finished first
	public float FlipTime = 0.125f;
	public int PosX = 0;
	public int PosY = 0;

	private NodeAction revealAction;

	private tk2dTextMesh labelTile;
	private tk2dBaseSprite spriteBackground;

	protected override void OnAwake()
	{
		base.OnAwake();
		labelTile = GetChildLabel("LabelTile");
		if (labelTile)
		{
			labelTile.text = String.Empty;
		}
		Character = String.Empty;
		BasicCharacter = String.Empty;
		IsSolid = true;
		spriteBackground = GetChildBaseSprite("SpriteBackground");
		GameController.RegisterUpdateCallback(this, true, false);
	}

	public void Init(WOFBoard board, int tileId)
	{
		Board = board;
		TileId = tileId;
	}

	protected override void OnStart()
	{
		base.OnStart();

		if (labelTile)
		{
			// Board is only set by Init, so Init has to be called before this point.
			labelTile.color = Board.TileLabelColor;
		}
		spriteBackground.color = Board.TileNormalColor;
		UpdateTile();
	}

	private void DoTileAnim()
	{
		animationPending = true;
	}

	private void PerformTileAnim()
	{
		// Stopping the earlier sequence keeps two rotations from fighting over the same transform.
		if (revealAction != null)
		{
			StopAction(revealAction);
		}
		if (FlipTime <= 0)
		{
			UpdateTile();
		}
		else
		{
			// At 90 degrees the tile is edge-on, so UpdateTile swaps label and color while it is
			// invisible, then it turns back to 0; a full flip takes 2 * FlipTime, 0.25 s by
			// default.
			revealAction = new NodeActionSequence(
				new NodeActionRotateToQuat(FlipTime, Quaternion.Euler(0, 90, 0), false),
				new NodeActionInvoke(UpdateTile),
				new NodeActionRotateToQuat(FlipTime, Quaternion.Euler(0, 0, 0), false)
			);
			RunAction(revealAction);
		}
	}

	protected override void OnLateUpdate()
	{
		base.OnLateUpdate();

		if (animationPending)
		{
			// Clearing the flag first means several setter calls in one frame collapse into a
			// single flip.
			animationPending = false;
			PerformTileAnim();
		}
	}

	private void UpdateTile()
	{
		if (labelTile)
		{
			// The label shows only on a non-solid tile with a base character, so an opened blank
			// tile stays empty.
			labelTile.SetActive(!IsSolid && !BasicCharacter.Equals(string.Empty));
			// Character is already upper-cased by SetCharacter; the case-insensitive compare skips
			// rewriting the text mesh when nothing really changed.
			if (!Character.Equals(labelTile.text, StringComparison.InvariantCultureIgnoreCase))
			{
				labelTile.text = Character;
			}
		}
		if (spriteBackground != null)
		{
			spriteBackground.color = IsSolid ? Board.TileSolidColor : Board.TileNormalColor;
		}
		if (MysteryPrize != null)
		{
			// A prize sits on the tile only while the base character is empty; otherwise Move
			// sends it back to the board.
			MysteryPrize.Move(BasicCharacter.Equals(String.Empty));
		}
	}

	public void SetCharacter(string tileChar, string basicTileChar)
	{
		// Only the first character is kept, e.g. "ab" becomes "a"; null or empty input gives an
		// empty string.
		string character = !string.IsNullOrEmpty(tileChar) ? tileChar.Substring(0, 1) : string.Empty;
		string basicCharacter = !string.IsNullOrEmpty(basicTileChar) ? basicTileChar.Substring(0, 1) : string.Empty;

		// Only a change of base character, ignoring case, queues a flip; a change to Character
		// alone shows at the next UpdateTile.
		if (!basicCharacter.Equals(BasicCharacter, StringComparison.InvariantCultureIgnoreCase))
		{
			DoTileAnim();
		}

		Character = character.ToUpperInvariant();
		BasicCharacter = basicCharacter;
	}

	public void SetSolid(bool solid)
	{
		// Setting the same value again does nothing, so no flip is queued.
		if (IsSolid != solid)
		{
			IsSolid = solid;
			DoTileAnim();
		}
	}

	public void SetFake(bool fake)
	{
		IsFake = fake;
		if (!fake)
		{
			// Clearing the fake flag also drops any highlight color.
			Highlight(false);
		}
	}

	public void Highlight(bool highlight)
	{
		if (spriteBackground != null)
		{
			// Highlight overrides the solid state; removing it restores the solid or normal color.
			spriteBackground.color = highlight ? Board.TileHighlightedColor : (IsSolid ? Board.TileSolidColor : Board.TileNormalColor);
		}
	}

	public void UpdatePosition(int posX, int posY)
	{
		// updates the tile position
		PosX = posX;
		PosY = posY;

	}
	public void SetPrize(WOFMysteryPrizeWidget widget)
	{
		// The widget is kept only if its prize is valid and sits at this tile's PosX and PosY; any
		// other input clears the reference.
		if (widget != null && widget.Prize != null && widget.Prize.PositionX == PosX && widget.Prize.PositionY == PosY && widget.Prize.IsValid)
		{
			MysteryPrize = widget;
			if (MysteryPrize != null)
			{
				// The prize is linked to the tile only when the base character is empty; otherwise
				// its Tile is cleared, so Move returns it to the board.
				MysteryPrize.SetTile(BasicCharacter.Equals(String.Empty) ? this : null);
				MysteryPrize.Move(BasicCharacter.Equals(String.Empty));
			}
		}
		else
		{
			MysteryPrize = null;
		}

	}

	public void ResetTile()
	{
		SetCharacter(string.Empty, string.Empty);
		SetSolid(true);
		UpdatePosition(-1, -1);
		SetPrize(null);
		SetFake(false);
	}

	public override void OnTouchEnded(InputData input)
	{
		// An admin touch on the last tile, where TileId equals Tiles.Count - 1, unlocks the
		// board's cheat menu.
		if (gameClient != null && gameClient.IsPlayerAdmin() && TileId + 1 == Board.Tiles.Count)
		{
			Board.UnlockCheatMenu();
		}
		base.OnTouchEnded(input);
	}
}
