using System;
using UnityEngine;

namespace TaldaRio
{
	/// A power gauge: while playing, the knob ("Knob") swings between its start and the knob end ("KnobEnd");
	/// the action button ("ButtonAction") picks the power (0 at the start, 1 at the end)
	public class PowerBar : Node
	{
		/// Moves the knob back and forth between its start and EndTransform, one way every duration seconds
		public class KnobAction : NodeAction
		{
			private readonly Vector3 start;

			public Transform EndTransform;

			public float Power { get; private set; }

			public KnobAction(float duration, Vector3 start, Transform endTransform) : base(duration)
			{
				this.start = start;
				EndTransform = endTransform;
			}

			public override void Update(float deltaSeconds)
			{
				if (HasFinished || GameObject == null || EndTransform == null)
				{
					return;
				}
				elapsed += deltaSeconds;
				var phase = duration > 0f ? elapsed / duration % 2f : 0f;
				Power = phase <= 1f ? phase : 2f - phase;
				GameObject.transform.localPosition = LerpUnclamped(start, EndTransform.localPosition, Power);
			}
		}

		public float KnobTime = 1f;

		public event Action<float> OnPowerChoosen;

		protected Button buttonAction;
		protected Button buttonUnlockSuperPower;
		protected KnobAction knobAction;
		private Transform knob;
		private Vector3 knobStart;

		protected override void OnAwake()
		{
			base.OnAwake();
			knob = GetChildTransform("Knob");
			buttonAction = GetChildButton("ButtonAction");
			buttonUnlockSuperPower = GetChildButton("ButtonUnlockSuperPower");
			if (buttonAction != null)
			{
				buttonAction.OnTouched += button => DoAction();
			}
			if (buttonUnlockSuperPower != null)
			{
				buttonUnlockSuperPower.OnTouched += button => UnlockSuperForce();
			}
			if (knob != null)
			{
				knobStart = knob.localPosition;
				knobAction = new KnobAction(KnobTime, knobStart, GetKnobEnd());
			}
		}

		public void Play()
		{
			if (knobAction != null)
			{
				Stop();
				RunAction(knobAction, knob);
			}
		}

		public void Stop()
		{
			if (knobAction != null)
			{
				StopAction(knobAction);
			}
		}

		public void ResetKnob()
		{
			if (knob != null)
			{
				knob.localPosition = knobStart;
			}
		}

		public void ShowUnlockForceButton(bool show)
		{
			if (buttonUnlockSuperPower != null)
			{
				buttonUnlockSuperPower.SetActive(show);
			}
		}

		/// Picks the power where the knob is and stops it
		public virtual void DoAction()
		{
			var power = knobAction != null ? knobAction.Power : 0f;
			Stop();
			NotifyPowerChoosen(power);
		}

		protected virtual void NotifyPowerChoosen(float power)
		{
			if (OnPowerChoosen != null)
			{
				OnPowerChoosen(power);
			}
		}

		protected virtual void UnlockSuperForce()
		{
		}

		protected virtual Transform GetKnobEnd()
		{
			return GetChildTransform("KnobEnd");
		}
	}
}
