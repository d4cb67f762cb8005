using System;
using PriroVio;
using TaldaRio;

/// One inbox row: title ("LabelTitle"), text ("LabelMessage") and the unread mark ("SpriteUnread").
/// Tapping it views the message and processes it (a gift is collected); "ButtonDelete" deletes it (a gift is turned down).
public class WidgetMessageBar : Button
{
	public Action<WidgetMessageBar> OnMessageViewed;

	private InboxController.InboxMessage message;

	protected override void OnAwake()
	{
		base.OnAwake();
		OnTouched += button => ViewMessage();
		GetChildButton("ButtonDelete").Map(button => button.OnTouched = _ => DeleteMessage());
	}

	public void SetMessage(InboxController.InboxMessage inboxMessage)
	{
		message = inboxMessage;
		message.MsgWidget = this;
		GetChildLabel("LabelTitle").Map(label => label.text = message.MessageData.GetTitle());
		GetChildLabel("LabelMessage").Map(label => label.text = message.MessageData.GetMessage());
		UpdateUnread();
	}

	public void UpdateUnread()
	{
		GetChildSprite("SpriteUnread").Map(sprite => sprite.SetActive(message != null && message.Unread));
	}

	private void ViewMessage()
	{
		if (message == null)
		{
			return;
		}
		message.ViewMessage();
		if (message.MessageData.CanBeProcessed())
		{
			message.ProcessMessage();
		}
		if (OnMessageViewed != null)
		{
			OnMessageViewed(this);
		}
	}

	private void DeleteMessage()
	{
		if (message == null || !message.MessageData.CanBeDeleted())
		{
			return;
		}
		message.MessageData.OnDelete();
		VelteVioController.Instance.InboxController.RemoveMessage(message.MessageData.GetId());
	}

	protected override void OnDie()
	{
		if (message != null && message.MsgWidget == this)
		{
			message.MsgWidget = null;
		}
		base.OnDie();
	}
}
