namespace TaldaRio
{
	/// A button with a badge ("Badge", its count in "LabelBadge") shown while there are notifications
	public class NotificationsButton : Button
	{
		private UnityEngine.Transform badge;
		private tk2dTextMesh labelBadge;

		protected override void OnAwake()
		{
			base.OnAwake();
			badge = GetChildTransform("Badge");
			labelBadge = GetChildLabel("LabelBadge");
			GameController.RegisterUpdateCallback(this);
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();
			var count = GetNotificationNumber();
			if (badge != null)
			{
				badge.SetActive(count > 0);
			}
			if (labelBadge != null)
			{
				labelBadge.text = count.ToString();
			}
		}

		protected virtual int GetNotificationNumber()
		{
			return 0;
		}
	}
}
