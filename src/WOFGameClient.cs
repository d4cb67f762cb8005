/*
 * Adds wheel-of-fortune game behaviour to the shared GameClient. Player actions are packed into
 * SmartFoxServer extension requests that carry an "sp" integer and go to the last joined room.
 * Game state is read from that room's variables, and two admin commands are forwarded as
 * "wheel.admin" messages. Game settings are read from the "wof_properties" global group. The
 * direct room getters call GetLastJoinedRoom and use its result straight away, so they need a
 * joined room; RoomVariablesOk and TryGetRoomVar are the checked paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using UnityEngine;

public class WOFGameClient : GameClient
{
	/// <summary>
	/// Same string as the literal group name passed by the static GetGame* helpers at the end of
	/// the class.
	/// </summary>
	public const string GAME_PROP_KEY = "wof_properties";
	public const string END_TURN_DELAY_PROP = "game.endturndelay";
	public const string WAITING_DELAY_PROP = "game.waitingdelay";
	public const string BLINK_TIME_PROP = "game.blinktime";
	public const string SUPER_WILD_ADVICE_PROP = "game.superwild.advicethreshold";
	public const string INVENTORY_ITEMS_PROP = "items";
	public const string SUPER_WILD_ADVICE_PREF = "game.wof.superwild.advice";
	public const string SUPER_FORCE_PREF = "game.wof.superforce";
	// Benefits
	public const string BENEFIT_SHOW_HINT = "wof.showHint";
	public const string BENEFIT_SHOW_USED = "wof.showMarkedWords";
	// Items
	public const string ITEM_SHOW_HINT = "wof.showHint";
	public const string ITEM_SHOW_USED = "wof.showMarkedWords";
	public const string ITEM_VOWEL = "wof.vowel";
	public const string ITEM_SUPER_WILD = "wof.superWild";
	// Currencies
	public const string DEL_CURRENCY_SUPER_FORCE = "wof.superStrength";

	// Gifts
	public const string GIFT_MYSTERYPRIZE = "wof.mysteryprize";

	/// <summary>
	/// Both flags come from HasBenefit using the benefit keys, not from inventory items.
	/// </summary>
	public bool HasShowHint { get { return HasBenefit(BENEFIT_SHOW_HINT); } }
	public bool HasShowUsed { get { return HasBenefit(BENEFIT_SHOW_USED); } }

	public override void RegisterServerCommands()
	{
		// Base commands are registered first; GameCommand1 then maps to rigging the next prize and
		// GameCommand2 to the solution message.
		base.RegisterServerCommands();
		RegisterAdminCommand(GameClient.AdminCommandType.GameCommand1, new GameClient.OnAdminCommandDelegate(AdminCommandNextPrize));
		RegisterAdminCommand(GameClient.AdminCommandType.GameCommand2, new GameClient.OnAdminCommandDelegate(AdminCommandSolution));
	}

	public override bool FeaturesLocalizedRooms() { return true; }

	public override string InitGameModeText(string modeText)
	{
		// With no room locale the mode text is returned unchanged; otherwise the localized
		// language name is appended after " - ".
		string roomLocale = GetRoomLocale();
		if (!string.IsNullOrEmpty(roomLocale))
			return string.Format("{0} - {1}", modeText, Locales.LocalizedLang(roomLocale));
		return modeText;
	}

	public override int GetDefaultGameMode(int defaultValue = 0)
	{
		try
		{
			// Game mode names are compared with the locale code, so a mode is chosen by matching
			// the current language; any exception during the lookup falls through to defaultValue.
			return GameModes.Find(m => m.Name.EqualsIgnoreCase(Locales.Instance.LocaleCode)).Id;
		}
		catch
		{
			return defaultValue;
		}
	}

	protected override string GetPreferedRoomLocale()
	{
		// Prefers the name of the last game mode as the room locale, which follows from mode names
		// matching locale codes.
		if (LastGameMode != null)
			return LastGameMode.Name;
		return base.GetPreferedRoomLocale();
	}

	public override void OnGiftsReceived(List<TaldaRio.Gift> pendingGifts)
	{
		base.OnGiftsReceived(pendingGifts);
		TaldaRio.Scene currentScene = !(GameController.Instance != null) ? null : GameController.Instance.CurrentScene;
		// Gifts are only handled here while a game scene is active; otherwise only the base
		// handling runs.
		if (!currentScene || !currentScene.IsGame)
			return;
		// Scans from the end, so only the last mystery prize gift in the list is accepted with a
		// dialog; the break leaves any other gifts alone.
		for (int index = pendingGifts.Count - 1; index >= 0; --index)
		{
			TaldaRio.Gift pendingGift = pendingGifts[index];
			if (pendingGift.ReasonRaw.Equals(GIFT_MYSTERYPRIZE, StringComparison.InvariantCultureIgnoreCase))
			{
				pendingGift.AcceptWithDialog();
				break;
			}
		}
	}

	private bool SendExtension(string extName, ISFSObject parameters, int sp)
	{
		// Writes "sp" into the caller's parameter object before sending; the send result is
		// returned but every caller here ignores it.
		parameters.PutInt("sp", sp);
		return this.SendExtensionRequest(GameClient.CreateExtensionRequest(extName, parameters, this.GetLastJoinedRoom()));
	}

	protected override void OnPlayerBenefitsUpdated()
	{
		base.OnPlayerBenefitsUpdated();
		// The as-cast yields null for any scene that is not a WOFGameScene, so only that scene is
		// told about benefit changes.
		WOFGameScene currentScene = !(GameController.Instance != null) ? null : GameController.Instance.CurrentScene as WOFGameScene;
		if (!currentScene)
			return;
		currentScene.OnBenefitsUpdated();
	}

	public void SpinWheel(int sp, int force)
	{
		ISFSObject parameters = SFSObject.NewInstance();
		// The force argument travels as "powerSpin".
		parameters.PutInt("powerSpin", force);
		this.SendExtension("wheel.spin", parameters, sp);
	}

	public void SelectVowel(char vowel, bool withRealCurrency, int sp)
	{
		ISFSObject parameters = SFSObject.NewInstance();
		parameters.PutUtfString("solution", vowel.ToString());
		// Tells the server whether the vowel is paid for with real currency.
		parameters.PutBool("withRealCurrency", withRealCurrency);
		this.SendExtension("wheel.selectVowel", parameters, sp);
	}

	public void SelectConsonant(char consonant, int sp)
	{
		ISFSObject parameters = SFSObject.NewInstance();
		parameters.PutUtfString("solution", consonant.ToString());
		this.SendExtension("wheel.selectConsonant", parameters, sp);
	}

	public void SelectRandom(bool choice, int sp)
	{
		ISFSObject parameters = SFSObject.NewInstance();
		parameters.PutBool("choice", choice);
		this.SendExtension("wheel.selectRandom", parameters, sp);
	}

	public void SelectWild(bool choice, int sp)
	{
		ISFSObject parameters = SFSObject.NewInstance();
		parameters.PutBool("choice", choice);
		this.SendExtension("wheel.selectWild", parameters, sp);
	}

	public void BoardResolve(char[] phrase, int sp)
	{
		// Each character becomes a one-character string, e.g. ['C','A','T'] is sent as
		// ["C","A","T"], with spaces kept in place.
		string[] solution = new string[phrase.Length];
		for (int index = 0; index < phrase.Length; ++index)
			solution[index] = phrase[index].ToString();
		ISFSObject parameters = SFSObject.NewInstance();
		parameters.PutUtfStringArray("solution", solution);
		this.SendExtension("wheel.resolve", parameters, sp);
	}

	public void BoardTryResolve(int sp)
	{
		ISFSObject parameters = SFSObject.NewInstance();
		// Sends only the "sp" value that SendExtension adds.
		this.SendExtension("wheel.tryResolve", parameters, sp);
	}

	public void PassTurn(int sp)
	{
		this.SendExtension("wheel.nextTurn", SFSObject.NewInstance(), sp);
	}

	public void SuperWild(int sp)
	{
		ISFSObject parameters = SFSObject.NewInstance();
		this.SendExtension("wheel.superWild", parameters, sp);
	}

	/// <summary>
	/// Spends the given amount of coins on super force, or requests the coin packs when the player can't afford it.
	/// </summary>
	/// <param name="amount">Currency amount</param>
	public bool SuperFocre(long amount)
	{
		const CurrencyType currencyType = CurrencyType.Coins;
		// A true result only means the delete request was issued; when coins fall short, the coin
		// packs are requested and false is returned.
		if (Player.UserVariables.HasEnoughCurrency(currencyType, amount)) {
			RequestDeleteCurrency(DEL_CURRENCY_SUPER_FORCE, amount, currencyType);
			return true;
		}
		RequestCurrencyPacks(currencyType);
		return false;
	}

	public void RequestShowHintItem()
	{
		this.RequestItemsByEquipmentType("wof.showHint", string.Empty);
	}

	public void RequestShowMarkedWords()
	{
		this.RequestItemsByEquipmentType("wof.showMarkedWords", string.Empty);
	}

	public void RequestVowelItem()
	{
		this.RequestItemsByEquipmentType("wof.vowel", string.Empty);
	}

	public void RequestSuperWildItem()
	{
		this.RequestItemsByEquipmentType("wof.superWild", string.Empty);
	}

	private void AdminCommandNextPrize(GameClient.AdminCommand command)
	{
		// Data without a "position" key finishes the command with Error and sends nothing.
		if (command.Data != null && command.Data.ContainsKey("position"))
		{
			this.AdminNextPrize((int) command.Data["position"]);
			command.FinishCommand(GameClient.AdminCommandResponseType.Success);
		}
		else
			command.FinishCommand(GameClient.AdminCommandResponseType.Error);
	}

	private void AdminCommandSolution(GameClient.AdminCommand command)
	{
		// Always reports Success once the message has been sent.
		this.AdminSolution();
		command.FinishCommand(GameClient.AdminCommandResponseType.Success);
	}

	/// <summary>
	/// Tell the server that the it's admin time and he rigged the next prize.
	/// </summary>
	/// <param name="position">The position to be defined as the next prize, or a negative value to reset the rigged prize.</param>
	public void AdminNextPrize(int position)
	{
		// Goes through SendExtensionRequest directly rather than SendExtension, so no "sp" value
		// is added.
		ISFSObject parameters = SFSObject.NewInstance();
		parameters.PutUtfString("message", "nextPrize");
		parameters.PutInt("position", position);
		this.SendExtensionRequest(GameClient.CreateExtensionRequest("wheel.admin", parameters, this.GetLastJoinedRoom()));
	}

	/// <summary>
	/// Sends the admin "solution" message to the server.
	/// </summary>
	public void AdminSolution()
	{
		// Like AdminNextPrize, it sends without "sp"; only the "message" field tells the two admin
		// requests apart.
		SFSObject parameters = SFSObject.NewInstance();
		parameters.PutUtfString("message", "solution");
		this.SendExtensionRequest(GameClient.CreateExtensionRequest("wheel.admin", parameters, this.GetLastJoinedRoom()));
	}

	public void DumpAllRoomVariables()
	{
		Sfs2X.Entities.Room joinedRoom = this.GetLastJoinedRoom();
		// Debug aid: object variables are logged through GetDump, and all other variables are
		// logged by their raw Value.
		foreach (RoomVariable roomVariable in joinedRoom.GetVariables())
		{
			ISFSObject objectValue = roomVariable.GetSFSObjectValue();
			Debug.LogWarning(string.Format("[RoomVariable {0} Dump]:\n\t{1}", roomVariable.Name, objectValue != null ? objectValue.GetDump() : roomVariable.Value));
		}
	}

	public RoomVariable GetRoomWOFStatus()
	{
		return this.GetLastJoinedRoom().GetVariable("wheelOfFortuneStatus");
	}

	public RoomVariable GetRoomWOFPersistentStatus()
	{
		return this.GetLastJoinedRoom().GetVariable("wheelOfFortunePersistent");
	}

	public RoomVariable GetRoomWOFRoundResults()
	{
		return this.GetLastJoinedRoom().GetVariable("roundResults");
	}

	public int GetCurrentWOFRoundNumber() {
		// The round number is the count of finished results plus one, e.g. two entries in
		// "roundResults" give round 3.
		return GetRoomWOFRoundResults().GetSFSArrayValue().Count + 1;
	}

	public int GetRoomWOFTimeTurnResolve()
	{
		return this.GetLastJoinedRoom().GetVariable("timeTurnResolve").GetIntValue();
	}

	public bool GetRoomWOFIsAutomoveTurn()
	{
		RoomVariable variable;
		// Unlike the other getters, this returns false instead of throwing when there is no room
		// or no "autoMove" variable.
		return this.TryGetRoomVar("autoMove", out variable) && variable.GetBoolValue();
	}

	public ISFSObject GetRoomWOFMisteryPrize()
	{
		return this.GetLastJoinedRoom().GetVariable("mysteryPrize").GetSFSObjectValue();
	}

	public RoomVariable GetRoomStep()
	{
		return this.GetLastJoinedRoom().GetVariable("step");
	}

	private bool TryGetRoomVar(string name, out RoomVariable variable)
	{
		Sfs2X.Entities.Room joinedRoom = this.GetLastJoinedRoom();
		// When no room is joined, or the room lacks the variable, the out value is null and the
		// method returns false.
		if (joinedRoom != null && joinedRoom.ContainsVariable(name))
		{
			variable = joinedRoom.GetVariable(name);
			return true;
		}
		variable = null;
		return false;
	}

	public bool RoomVariablesOk()
	{
		// Only checks that a room is joined, not that any particular variable exists.
		return this.GetLastJoinedRoom() != null;
	}

	public static bool GetGameFlag(string key, bool defaultValue)
	{
		// Each static helper reads from the game's "wof_properties" group through GameController
		// and passes the caller's default along.
		return GameController.GetGlobalFlag(key, defaultValue, "wof_properties", null);
	}

	public static int GetGameInt(string key, int defaultValue)
	{
		return GameController.GetGlobalInt(key, defaultValue, "wof_properties", null);
	}

	public static float GetGameFloat(string key, float defaultValue)
	{
		return GameController.GetGlobalFloat(key, defaultValue, "wof_properties", null);
	}

	public static Hashtable GetGameDict(string key, Hashtable defaultValue = null)
	{
		return GameController.GetGlobalDict(key, defaultValue, "wof_properties", null);
	}

	public static ArrayList GetGameArray(string key, ArrayList defaultValue)
	{
		return GameController.GetGlobalArray(key, defaultValue, "wof_properties", null);
	}
}
