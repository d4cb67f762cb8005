using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using Facebook.Unity;
using TaldaRio;
using TaldaRio.Extensions;

public class TopMenu : TaldaRio.Node
{
	public bool PlayerBoxesInited;
	bool pairs;
	bool desdentOrder;
	bool communityBoard;
	bool inverse;

	#region Lists
	List<GameObject> playerBoxes;
	List<tk2dSprite> duelIcons;
	#endregion

	Vector3 originalOffScreenPosition;

	#region Init
	protected override void OnAwake()
	{

		playerBoxes = new List<GameObject>();
		duelIcons = new List<tk2dSprite>();
		for (int i = 0; i < 4; i++)
		{
			playerBoxes.Add(GetChildGameObject("PlayerBox" + i));
		}
	}

	protected override void OnStart()
	{
		base.OnStart();
		for (int i = 0; i < 4; i++)
		{
			playerBoxes[i].GetComponent<WidgetSmallPlayerBox>().Init(TaldaRio.PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene as GameScene);
		}
		originalOffScreenPosition = playerBoxes[0].transform.localPosition;
		foreach (var box in playerBoxes)
		{
			WidgetSmallPlayerBox widget = box.GetComponent<WidgetSmallPlayerBox>();
			widget.GetChildSprite("SpriteTurnFeedback").gameObject.SetActive(false);
		}

		for (int i = 0; i < 2; i++)
		{
			this.GetChildLabel("LabelNumPointsPair" + i).gameObject.SetActive(false);
		}
		for (int i = 0; i < 3; i++)
		{
			duelIcons.Add(this.GetSprite("VS" + i));
		}

		gameObject.IncSortingOrderRecursively(Node.CurrentScene.TopMenuBaseSortingLayer);
	}

	/// <summary>
	/// Initializes the TopMenu widget with the corresponding data of number of players in a game and ranking order
	/// </summary>
	/// <param name="numPlayersGame">Number players.</param>
	/// <param name="rankingDesdendentOrder">If set to <c>true</c> ranking desdendent order.</param>
	/// <param name="isCommunityBoard">If set to <c>true</c> is community board.</param>
	/// <param name="roomFast">If set to <c>true</c> room fast.</param>
	/// <param name="roomPairs">If set to <c>true</c> room pairs.</param>
	/// <param name="roomBagCoins">Room bag coins.</param>
	public void Init(int numPlayersGame, bool rankingDesdendentOrder, bool isCommunityBoard, bool roomFast, bool roomPairs, long roomBagCoins, bool roomInverse = false)
	{
		communityBoard = isCommunityBoard;
		desdentOrder = rankingDesdendentOrder;
		pairs = roomPairs;
		inverse = roomInverse;

		InitTopMenuPlayerBoxesPositions(numPlayersGame, roomPairs);
	}
	#endregion

	#region Update

	public void UpdatePoints(int[] finalPoints)
	{
		var labelPair0 = GetChildLabel("LabelNumPointsPair0");
		var labelPair1 = GetChildLabel("LabelNumPointsPair1");

		if (labelPair0 == null || labelPair1 == null)
			return;

		if (pairs)
		{
			if (communityBoard)
			{
				labelPair0.text = (inverse ? finalPoints[1] : finalPoints[0]).ToString();
				labelPair1.text = (inverse ? finalPoints[0] : finalPoints[1]).ToString();
			}
			else
			{
				labelPair0.text = (inverse ? finalPoints[1] + finalPoints[3] : finalPoints[0] + finalPoints[2]).ToString();
				labelPair1.text = (inverse ? finalPoints[0] + finalPoints[2] : finalPoints[1] + finalPoints[3]).ToString();
			}
		}

		//NOTE: this is to avoid calling points ordering function in room.js for all clients
		var pointsTemp = new int[finalPoints.Length];
		System.Array.Copy(finalPoints, pointsTemp, finalPoints.Length);
		if (pairs && inverse)
		{
			System.Array.Reverse(pointsTemp);
		}
	}

	/// <summary>
	/// Shows the turn feedback.
	/// </summary>
	/// <param name="boxTurn">Box turn.</param>
	public void ShowTurnFeedback(int boxTurn)
	{
		for (int i = 0; i < playerBoxes.Count; i++)
		{
			var box = playerBoxes[i];
			WidgetSmallPlayerBox widget = box.GetComponent<WidgetSmallPlayerBox>();
			widget.GetChildSprite("SpriteTurnFeedback").gameObject.SetActive(i == boxTurn);
		}
	}

	/// <summary>
	/// Resets the positions to out the screen.
	/// </summary>
	void ResetPositions()
	{
		foreach (var box in playerBoxes)
		{
			box.transform.localPosition = originalOffScreenPosition;
		}
		for (int i = 0; i < duelIcons.Count(); i++)
		{
			duelIcons[i].transform.localPosition = originalOffScreenPosition;
		}
	}

	/// <summary>
	/// Places the player boxes and duel icons for the room configuration.
	/// </summary>
	/// <param name="numPlayersGame">Number players game.</param>
	/// <param name="roomPairs">If set to <c>true</c> room pairs.</param>
	public void InitTopMenuPlayerBoxesPositions(int numPlayersGame, bool roomPairs)
	{
		ResetPositions();
		for (int i = 0; i < 2; i++)
		{
			this.GetChildLabel("LabelNumPointsPair" + i).gameObject.SetActive(pairs);
		}
		var parentTransform = (!pairs) ? this.GetTransform("Settings").transform.Find(numPlayersGame + "P") : this.GetTransform("Settings").transform.Find("4PPair");

		int count = 0;
		foreach (var box in playerBoxes.Where(box => box.gameObject.activeSelf))
		{
			PlayerBoxesInited = true;
			WidgetSmallPlayerBox widget = box.GetComponent<WidgetSmallPlayerBox>();

			int pos = (!pairs) ? count : widget.TablePosition;

			Transform t = parentTransform.transform.Find("PositionP" + pos);
			box.transform.localPosition = t.transform.localPosition;
			widget.GetChildLabel("LabelNumPoints").gameObject.SetActive(!pairs);

			count++;
		}
		for (int i = 0; i < numPlayersGame - 1; i++)
		{
			duelIcons[i].transform.localPosition = parentTransform.transform.Find("PositionVS" + i).transform.localPosition;

			if (roomPairs) //Only show one VS icon
				break;
		}
	}

	public void UpdatePlayerBoxes(UserVariables userVars, int pos)
	{
		if (pos >= 0 && pos < playerBoxes.Count)
		{
			WidgetSmallPlayerBox widget = playerBoxes[pos].GetComponent<WidgetSmallPlayerBox>();
			bool pairs = gameClient != null && gameClient.GetRoomPairs();
			var layer = Node.CurrentScene == null ? -1 : Node.CurrentScene.TopMenuBaseSortingLayer - 1;
			widget.UpdateUserVariables(userVars, pairs, layer);
		}
	}

	public void UpdatePotPlayer(int pos, bool hasPot)
	{
		if (playerBoxes.Count > pos && playerBoxes[pos] != null)
		{
			WidgetSmallPlayerBox widget = playerBoxes[pos].GetComponent<WidgetSmallPlayerBox>();
			widget.UpdatePot(hasPot);
		}
	}
	#endregion

	public void ClearGameState()
	{
		foreach (var box in playerBoxes)
		{
			WidgetSmallPlayerBox widget = box.GetComponent<WidgetSmallPlayerBox>();
			widget.ClearGameState();
		}

		ResetPositions();
	}

	#region Overrides
	#endregion
}
