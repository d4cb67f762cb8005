/*
 * Toast data for an info or error message with a title, text and tap callback; the type only
 * chooses the icon sprite name.
 */
using System;
using TaldaRio;

public class MessageToastData : ToastManager.ToastData
{
	public enum MessageType
	{
		Info,
		Error
	}

	public readonly string IconName;
	public readonly string Title;
	public readonly string Message;
	public readonly Action<WidgetToast> OnTap;

	public MessageToastData(MessageType type, string title, string message, float duration, Action<WidgetToast> onTap) : base(duration)
	{
		IconName = type == MessageType.Error ? "icon-error" : "icon-info";
		Title = title;
		Message = message;
		OnTap = onTap;
	}
}
