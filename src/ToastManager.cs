/*
 * Queues toasts and shows them one at a time on the single WidgetToast found among its children.
 * AddNewToastData turns achievements into toast data and enqueues anything usable. Each frame,
 * Update hides the shown toast once its time has passed and shows the next one, recording when
 * that one must end.
 */
using System.Collections.Generic;
using System.Linq;
using TaldaRio;
using UnityEngine;

/// Shows the toasts one after the other, each for its duration, on the WidgetToast of its prefab (Prefabs/Widgets/ToastManager)
public class ToastManager : PersistentSingleton<ToastManager, ReuseGameObject>
{
	public abstract class ToastData
	{
		public readonly float Duration;

		protected ToastData(float duration)
		{
			Duration = duration;
		}
	}

	private const float MessageDuration = 3f;

	private readonly Queue<ToastData> pending = new Queue<ToastData>();
	private WidgetToast toast;
	private float shownUntil;

	protected override void OnAwake()
	{
		base.OnAwake();
		// Inactive children count too. Without a WidgetToast every toast is refused and Update
		// does nothing.
		toast = GetComponentsInChildren<WidgetToast>(true).FirstOrDefault();
		if (toast != null)
		{
			toast.Hide();
		}
	}

	/// Queues a toast: toast data, or an achievement (shown as an AchievementToastData)
	public void AddNewToastData<T>(T data)
	{
		var achievement = data as AchievementSimple;
		// Any T that is neither an achievement nor ToastData yields null and is logged instead of
		// queued.
		var toastData = achievement != null ? new AchievementToastData(achievement) : data as ToastData;
		if (toastData == null || toast == null)
		{
			PSLog.W(CommonLogCategories.UI)(PSLog.Format("Toast not shown: {0}", data));
			return;
		}
		pending.Enqueue(toastData);
	}

	public static void FireInfoToast(string title, string message)
	{
		Instance.AddNewToastData(new MessageToastData(MessageToastData.MessageType.Info, title, message, MessageDuration, null));
	}

	public static void FireErrorToast(string title, string message)
	{
		Instance.AddNewToastData(new MessageToastData(MessageToastData.MessageType.Error, title, message, MessageDuration, null));
	}

	void Update()
	{
		// A toast is up and its time has not run out, so nothing changes this frame.
		if (toast == null || (toast.Data != null && Time.time < shownUntil))
		{
			return;
		}
		if (toast.Data != null)
		{
			toast.Hide();
		}
		if (pending.Count > 0)
		{
			var data = pending.Dequeue();
			// For example, Duration 3 shown at Time.time 10 stays until 13.
			shownUntil = Time.time + data.Duration;
			toast.Show(data);
		}
	}
}
