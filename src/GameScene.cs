using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

/// <summary>
/// Base of the turn-based table games. PlayerList holds one entry per seat (an empty seat has no TalsavikId), filled
/// from the per-player user variables (z = seat). The scene shows the seats on the top menu's player boxes, runs the
/// turn counter, shows the waiting popup until the game starts, the duel intro when it starts, and the manual-absent
/// popup while the server keeps the local player absent.
/// </summary>
public class GameScene : BaseGameScene
{
	private const string LoadingGameDataTag = "LoadingGameData";

	public event Action<List<UserVariables>> OnPlayerListUpdated;

	public bool ManualAbsentActive { get; set; }

	/// <summary>
	/// Whether the top menu ranks the players by their points.
	/// </summary>
	public bool FeaturesGameRanking { get; set; }

	protected List<GameObject> playerBoxes = new List<GameObject>();

	private TopMenu topMenu;
	private bool turnTimeEndRequested;

	protected override void OnAwake()
	{
		base.OnAwake();
		topMenu = GetChildWidget<TopMenu>("TopMenu");
		for (var box = GetChildGameObject("PlayerBox0"); box != null; box = GetChildGameObject("PlayerBox" + playerBoxes.Count))
		{
			playerBoxes.Add(box);
		}
	}

	protected override void RegisterServerCommands()
	{
		base.RegisterServerCommands();
		SubscribeToServerEvent(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
		SubscribeToServerEvent(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
		SubscribeToServerExtension("game.manualAbsent", OnReceivedManualAbsent);
	}

	protected override void InitGame(int maxPlayers)
	{
		base.InitGame(maxPlayers);
		var roomPlayers = gameClient.GetMaxPlayersInRoom();
		maxPlayersGame = roomPlayers > 0 ? Math.Min(maxPlayers, roomPlayers) : maxPlayers;
		PlayerList.Clear();
		for (var seat = 0; seat < maxPlayersGame; seat++)
		{
			PlayerList.Add(new UserVariables(seat));
		}
		for (var i = 0; i < playerBoxes.Count; i++)
		{
			playerBoxes[i].SetActive(i < maxPlayersGame);
		}
		var timeTurn = gameClient.GetLastJoinedRoom().GetVariable("timeTurn");
		roomTimeTurn = timeTurn == null ? 0 : timeTurn.GetIntValue();
		updatePlayersOnNextTick = true;

		foreach (var user in gameClient.GetLastJoinedRoom().UserList)
		{
			gameClient.RequestUserVariables(gameClient.GetTalsavikId(user as SFSUser));
		}

		if (gameStarted)
		{
			return;
		}
		if ("true".Equals(gameClient.GetRoomGameStarted(), StringComparison.OrdinalIgnoreCase))
		{
			ShowLoading("PopupLoading.loadingGameData", LoadingGameDataTag);
		}
		else
		{
			OpenPopupUnique<PopupWaitingUsers>(p =>
			{
				if (gameStarted)
				{
					p.Close();
					return;
				}
				p.Init(maxPlayersGame, gameClient.GetRoomPairs(), gameClient.GetRoomFast(), gameClient.GetRoomRounds(),
					gameClient.GetRoomMaxPoints(), gameClient.GetRoomBetCoins());
			});
		}
	}

	protected override void OnReceivedLobbyUserVariables(ServerCommand command)
	{
		base.OnReceivedLobbyUserVariables(command);
		var player = new UserVariables();
		player.UpdateUser(command);
		if (player.Z < 0 || player.Z >= PlayerList.Count)
		{
			return;
		}
		for (var seat = 0; seat < PlayerList.Count; seat++)
		{
			if (seat != player.Z && PlayerList[seat].TalsavikId == player.TalsavikId)
			{
				PlayerList[seat].EmptyUser(seat);
			}
		}
		PlayerList[player.Z] = player;
		if (player.IsLocalPlayer)
		{
			playerPosition = player.Z;
		}
		updatePlayersOnNextTick = true;
	}

	/// <summary>
	/// Joined another game room (the game is played again): the scene starts over for it.
	/// </summary>
	protected override void OnRoomJoin()
	{
		base.OnRoomJoin();
		ReloadScene();
	}

	private void OnUserEnterRoom(ServerCommand command)
	{
		gameClient.RequestUserVariables(gameClient.GetTalsavikId(command.SmartFoxEvent.Params["user"] as SFSUser));
	}

	private void OnUserExitRoom(ServerCommand command)
	{
		var user = (User)command.SmartFoxEvent.Params["user"];
		// a player who leaves a started game keeps the seat until its end, for the results
		if (user.IsItMe || (gameStarted && !gameEnded))
		{
			return;
		}
		for (var seat = 0; seat < PlayerList.Count; seat++)
		{
			if (PlayerList[seat].PlayerId == user.Id)
			{
				PlayerList[seat].EmptyUser(seat);
				updatePlayersOnNextTick = true;
			}
		}
	}

	private void OnReceivedManualAbsent(ISFSObject obj)
	{
		if (!obj.GetBool("manualAbsent", false))
		{
			ClosePopup<PopupManualAbsent>();
		}
		else if (HasManualAbsent && !ManualAbsentActive)
		{
			OpenPopupUnique<PopupManualAbsent>();
		}
	}

	/// <summary>
	/// Runs on the update after a change, so every player box has started.
	/// </summary>
	private void UpdatePlayers()
	{
		updatePlayersOnNextTick = false;
		numPlayersGame = GetUsableUserVariablesList().Count;
		topMenu.Map(menu =>
		{
			if (!menu.PlayerBoxesInited)
			{
				menu.Init(maxPlayersGame, FeaturesGameRanking, false, gameClient.GetRoomFast(), gameClient.GetRoomPairs(), gameClient.GetRoomBagCoins());
			}
		});
		for (var seat = 0; seat < PlayerList.Count; seat++)
		{
			if (PlayerList[seat].TalsavikId != 0)
			{
				var player = PlayerList[seat];
				topMenu.Map(menu => menu.UpdatePlayerBoxes(player, seat));
			}
		}
		FindPopup<PopupWaitingUsers>().Map(p => p.SetLoadingGame(numPlayersGame == maxPlayersGame));
		if (OnPlayerListUpdated != null)
		{
			OnPlayerListUpdated(PlayerList);
		}
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		if (updatePlayersOnNextTick)
		{
			UpdatePlayers();
		}
		if (turnTimeGoal > 0)
		{
			turnTimeProgressLeft = Math.Max(0L, turnTimeGoal - TimeUtils.CurrentTimeMillis());
			if (turnTimeProgressLeft == 0 && !turnTimeEndRequested && gameStarted && !gameEnded && IsLocalPlayerTurn())
			{
				turnTimeEndRequested = true;
				gameClient.RequestTimeTurnEnd();
			}
		}
	}

	protected virtual void StartGame()
	{
		var initial = !gameStarted;
		gameStarted = true;
		gameEnded = false;
		gameStopped = false;
		ClosePopup<PopupWaitingUsers>();
		if (initial)
		{
			InitialStartGame();
		}
	}

	/// <summary>
	/// First start of the game in this scene: the duel intro of the seated players.
	/// </summary>
	protected virtual void InitialStartGame()
	{
		OpenPopupUnique<PopupGameDuel>(p => p.Init(GetUsableUserVariablesList()), p => OnDuelPopupFinished());
	}

	public virtual void OnDuelPopupFinished()
	{
		RestartCounter<WidgetPlayerBox>();
	}

	protected virtual void PerformTurn()
	{
		topMenu.Map(menu => menu.ShowTurnFeedback(currentTurn));
	}

	public void CloseLoadingGameDataPopup()
	{
		CloseLoading(LoadingGameDataTag);
	}

	public void StopAllPlayerCounters(bool init)
	{
		foreach (var box in GetActivePlayerBoxes<WidgetPlayerBox>())
		{
			box.StopCountdown(init);
		}
		turnTimeGoal = 0;
	}

	/// <summary>
	/// Starts the turn counter again, on the box of the player in turn.
	/// </summary>
	public void RestartCounter<T>() where T : WidgetPlayerBox
	{
		StopAllPlayerCounters(false);
		turnTimeStart = TimeUtils.CurrentTimeMillis();
		turnTimeGoal = roomTimeTurn > 0 ? gameClient.GetGoalTime(roomTimeTurn) : 0;
		turnTimeEndRequested = false;
		var boxes = GetActivePlayerBoxes<T>();
		if (currentTurn < boxes.Count)
		{
			boxes[currentTurn].StartCountdown();
		}
	}

	/// <param name="occlusionPanel">Whether the message dims what is behind it.</param>
	public void ShowMessage(string message, string title, Action<bool> onAccept, string popupTag, bool occlusionPanel)
	{
		OpenPopup<PopupSystem>(p =>
		{
			p.Init(message, PopupSystem.CustomType.SimpleMessage, title, false, (accept, remember) =>
			{
				if (onAccept != null)
				{
					onAccept(accept);
				}
			});
			p.OnOpen += popup => popup.Dim.Map(dim => dim.SetActive(occlusionPanel));
		}, null, popupTag);
	}

	private List<T> GetActivePlayerBoxes<T>() where T : WidgetPlayerBox
	{
		return playerBoxes.Select(box => box.GetComponent<T>()).Where(box => box != null && box.IsActive).ToList();
	}
}
