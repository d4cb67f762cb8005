/*
 * Keeps the last few chat messages the server pushes, shows them in a label and sends typed text
 * as chat. Each incoming message is typed as user or system and passed through the optional
 * OnCheckValidMessage filter with the chat locale of the current game locale. It is then stored,
 * and also counted as unread while the panel is rolled up. Toggling rolls the full panel up or
 * down, turns input on only while unrolled and clears the unread count on unrolling.
 */
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;
using TaldaRio;
using TaldaRio.UI.Extensions;
using TaldaRio.UI.UITypes;
using UnityEngine;

/// The chat panel: shows the chat messages the server sends ("lobby.message") that the scene accepts, in "LabelMessages";
/// text confirmed in "TextFieldChat" is sent. Rolled up it only counts the unread messages; unrolled it shows "FullChat"
/// and takes the touches, until one lands outside it.
public class WidgetChat : ChatWidgetContainer
{
	public enum ChatMessageType
	{
		USER,
		SYSTEM
	}

	public class LoggedChatMessage
	{
		public ChatMessageType Type;
		public string Locale;
		public string Nickname;
		public string Text;
	}

	public delegate bool OnCheckValidMessageDelegate(LoggedChatMessage message, string chatLocale);

	/// <summary>
	/// The stored list is capped at this many, and the oldest message drops first.
	/// </summary>
	private const int MaxShownMessages = 8;

	public OnCheckValidMessageDelegate OnCheckValidMessage;

	private readonly List<LoggedChatMessage> messages = new List<LoggedChatMessage>();
	private tk2dTextMesh labelMessages;
	private GameObject fullChat;

	public bool IsChatUnrolled { get; private set; }

	public int UnreadMessages { get; private set; }

	protected override void OnAwake()
	{
		base.OnAwake();
		labelMessages = GetChildLabel("LabelMessages");
		fullChat = GetChildGameObject("FullChat");
		var textField = GetChildWidget<TextField>("TextFieldChat");
		if (textField != null)
		{
			textField.OnDoneDelegate = field =>
			{
				// Whitespace-only text is not sent, but the field is cleared either way. Text that
				// passes is sent untrimmed.
				if (!string.IsNullOrEmpty(field.GetText().Trim()))
				{
					gameClient.SendChatMessage(field.GetText());
				}
				field.Clear();
			};
		}
		// Starts rolled up, since IsChatUnrolled begins false, with the full panel hidden and
		// input off.
		ShowUnrolled();
	}

	protected override void RegisterServerCommands()
	{
		base.RegisterServerCommands();
		SubscribeToServerExtension("lobby.message", OnMessage);
	}

	public void RequestToggleFullChat()
	{
		IsChatUnrolled = !IsChatUnrolled;
		if (IsChatUnrolled)
		{
			UnreadMessages = 0;
		}
		ShowUnrolled();
	}

	protected override void OnTouchEnded(InputData input)
	{
		base.OnTouchEnded(input);
		// With no FullChat object, any touch rolls the chat up again.
		if (IsChatUnrolled && (fullChat == null || !fullChat.GetMaxBounds().Contains2D(input.TouchPos)))
		{
			RequestToggleFullChat();
		}
	}

	private void ShowUnrolled()
	{
		if (fullChat != null)
		{
			fullChat.SetActive(IsChatUnrolled);
		}
		EnableInput(IsChatUnrolled);
	}

	private void OnMessage(ISFSObject parameters)
	{
		var message = new LoggedChatMessage
		{
			Type = parameters.ContainsKey("id") && parameters.GetLong("id") > 0 ? ChatMessageType.USER : ChatMessageType.SYSTEM,
			Locale = parameters.ContainsKey("l") ? parameters.GetUtfString("l") : string.Empty,
			Nickname = parameters.ContainsKey("n") ? parameters.GetUtfString("n") : string.Empty,
			Text = parameters.GetUtfString("m")
		};
		var chatLocale = LocaleCodes.LocaleCodeChat(Locales.Instance.LocaleCode);
		// A filter that returns false drops the message before it is stored or counted. With no
		// filter, every message is kept.
		if (OnCheckValidMessage != null && !OnCheckValidMessage(message, chatLocale))
		{
			return;
		}
		messages.Add(message);
		// For example, the ninth message pushes out the first, leaving eight.
		if (messages.Count > MaxShownMessages)
		{
			messages.RemoveAt(0);
		}
		if (!IsChatUnrolled)
		{
			UnreadMessages++;
		}
		if (labelMessages != null)
		{
			// The label is rebuilt from the whole list each time, one line per message. A line
			// reads "nickname: text", or just the text when there is no nickname.
			labelMessages.text = string.Join("\n", messages.Select(m => string.IsNullOrEmpty(m.Nickname) ? m.Text : m.Nickname + ": " + m.Text).ToArray());
		}
	}
}
