/*
 * Lets a group broadcast changes in its rotation, released child and order-in-layer to
 * subscribers. Each notification method invokes its delegate with the previously stored value and
 * the new one, then stores the new one. On the first call of each, the "old" argument is the
 * field's default value.
 */
namespace TaldaRio
{
	public class WidgetGroup : Node
	{
		public enum OrderProgationMode
		{
			Increment,//Adds the defined ordering value to the group's ordering value as a whole
			Set//Sets a new value for the whole group's ordering value
		}
		
		public delegate void OnGroupRotationChangedDelegate(UnityEngine.Quaternion old, UnityEngine.Quaternion current);
		public OnGroupRotationChangedDelegate OnGroupRotationChanged;
		
		public delegate void OnGroupOrderInLayerChangedDelegate(int old, int groupsCurrent, int propagationValue, OrderProgationMode mode);
		public OnGroupOrderInLayerChangedDelegate OnGroupOrderInLayerChanged;
		
		public delegate void OnChildReleasedDelegate(UnityEngine.GameObject old, UnityEngine.GameObject current);
		public OnChildReleasedDelegate OnChildReleased;
		
		private int oldGroupOrderInLayer;
		private UnityEngine.Quaternion oldRotation;
		/// <summary>
		/// Holds the last object passed to OnChildReleasedNotification and is passed as the "old"
		/// object on the next call.
		/// </summary>
		public UnityEngine.GameObject oldFocus;
		
		public void OnGroupRotationChangedNotification(UnityEngine.Quaternion current)
		{
			if(OnGroupRotationChanged != null)
				OnGroupRotationChanged(oldRotation, current);
			
			oldRotation = current;
		}
		
		public void OnChildReleasedNotification(UnityEngine.GameObject current)
		{
			if(OnChildReleased != null)
				OnChildReleased(oldFocus, current);
			
			oldFocus = current;
		}
		
		/// <summary>
		/// By default this reports an increment of 1.
		/// </summary>
		public void OnGroupOrderInLayerChangedNotification(int groupsCurrent, int propagationValue = 1, OrderProgationMode mode = OrderProgationMode.Increment)
		{
			if(OnGroupOrderInLayerChanged != null)
				OnGroupOrderInLayerChanged(oldGroupOrderInLayer, groupsCurrent, propagationValue, mode);
			
			oldGroupOrderInLayer = groupsCurrent;
		}
		
		/// <summary>
		/// Removing the handler before adding it means that registering the same handler twice
		/// leaves one subscription.
		/// </summary>
		public void RegisterDelegate(OnChildReleasedDelegate onGroupChildReleased)
		{
			OnChildReleased -= onGroupChildReleased;
			OnChildReleased += onGroupChildReleased;
		}
	}
}
