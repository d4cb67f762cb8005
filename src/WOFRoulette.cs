using System;
using System.Collections.Generic;
using TaldaRio;
using UnityEngine;

/// The wheel of fortune. "Wheel" turns clockwise with the slices (WOFSlice) round it, slice i centred i slices from the
/// pointer at the top. A spin turns `power` full turns, then keeps turning until told the prize, then slows down onto it.
/// The wheel moves between the board's "RouletteOffscreen", "RouletteStart" and "RouletteEnd" places.
public class WOFRoulette : Node
{
	/// <summary>
	/// Member names are joined to "Roulette" to find the board's places, so renaming one loses its
	/// place.
	/// </summary>
	public enum State
	{
		Offscreen,
		Start,
		End
	}

	private const float MoveTime = 0.55f;

	public event Action<RouletteSlice> OnSliceSelected;
	public event Action OnSpinMax;
	public event Action OnEndedSpinning;

	private WOFBoard board;
	private Transform wheel;
	private State state = State.Offscreen;
	private float angle;
	private float speed;
	private float spinMaxAngle;
	private bool spinMaxSent;
	private bool stopping;
	private float stopFrom;
	private float stopDistance;
	private float stopTime;
	private float stopElapsed;
	private int stopSlice;

	public List<RouletteSlice> SliceList { get; private set; }

	public bool Playing { get; private set; }

	protected override void OnAwake()
	{
		base.OnAwake();
		wheel = GetChildTransform("Wheel") ?? transform;
		SliceList = new List<RouletteSlice>(GetAllChildrenWidgetRecursive<RouletteSlice>(wheel.gameObject));
		GameController.RegisterUpdateCallback(this);
	}

	public void Init(WOFBoard board)
	{
		this.board = board;
		// ShowRouletteState moves nothing without a board, so the current state's place is first
		// reached here.
		ShowRouletteState(state);
	}

	public void UpdatePersistentStatus(WOFPersistentStatus status)
	{
		if (status.Wheel == null)
		{
			return;
		}
		for (var i = 0; i < SliceList.Count && i < status.Wheel.Count; i++)
		{
			var slice = SliceList[i] as WOFSlice;
			if (slice != null)
			{
				slice.Prize = status.Wheel[i];
			}
		}
	}

	/// Turns `power` full turns at `speed` turns a second, then goes on until StopAtPrize
	public void Spin(int power, float speed)
	{
		Playing = true;
		// A new spin cancels a stop in progress and sends OnSpinMax again.
		stopping = false;
		spinMaxSent = false;
		this.speed = speed * 360f;
		spinMaxAngle = angle + power * 360f;
	}

	/// Slows down onto the slice of the prize (or the slice under the pointer when there is none), at least one turn away and
	/// past the spin's full turns; a wheel without slices just slows down to rest
	public void StopAtPrize(WOFPrize prize)
	{
		if (!Playing || stopping)
		{
			return;
		}
		stopSlice = SliceList.Count == 0 ? -1 : prize == null ? SliceAt(angle) : SliceIndexOf(prize);
		var target = stopSlice < 0 ? angle : stopSlice * 360f / SliceList.Count;
		// Ends on the target and past spinMaxAngle, since left-over turns round up, one at least.
		// With 8 slices, slice 3 (135), angle 1000 and max 1180, that is 215 + 360 = 575.
		var distance = Wrap(target - angle, 360f) + Mathf.Max(360f, Mathf.CeilToInt((spinMaxAngle - angle) / 360f) * 360f);
		stopping = true;
		stopFrom = angle;
		stopDistance = distance;
		stopElapsed = 0f;
		// constant deceleration from the spinning speed down to rest
		stopTime = 2f * distance / Mathf.Max(speed, 1f);
	}

	public void ShowRouletteState(State newState)
	{
		state = newState;
		var place = board != null ? board.GetChildTransform("Roulette" + newState) : null;
		if (place != null)
		{
			StopAction<NodeActionMoveTo>();
			RunAction(new NodeActionMoveTo(MoveTime, place.position, true));
		}
	}

	/// Switches the wheel between its start and end places
	public void TogglePositions()
	{
		ShowRouletteState(state == State.End ? State.Start : State.End);
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		if (!Playing)
		{
			return;
		}
		var deltaSeconds = Time.deltaTime;
		if (stopping)
		{
			stopElapsed += deltaSeconds;
			var t = Mathf.Clamp01(stopElapsed / stopTime);
			// Ease-out whose starting rate, 2 × stopDistance / stopTime, equals speed, so the
			// slowing starts without a jump.
			angle = stopFrom + stopDistance * (1f - (1f - t) * (1f - t));
			if (t >= 1f)
			{
				Playing = false;
				stopping = false;
			}
		}
		else
		{
			angle += speed * deltaSeconds;
		}
		wheel.localRotation = Quaternion.Euler(0f, 0f, -angle);
		// The stop is sized to reach spinMaxAngle, so OnSpinMax comes by the frame the stop ends,
		// ahead of its events.
		if (!spinMaxSent && angle >= spinMaxAngle)
		{
			spinMaxSent = true;
			if (OnSpinMax != null)
			{
				OnSpinMax();
			}
		}
		if (!Playing)
		{
			if (OnSliceSelected != null)
			{
				OnSliceSelected(stopSlice >= 0 ? SliceList[stopSlice] : null);
			}
			if (OnEndedSpinning != null)
			{
				OnEndedSpinning();
			}
		}
	}

	private int SliceAt(float wheelAngle)
	{
		// Nearest slice to the pointer. With 8 slices at angle 1000, round(22.2) = 22 wraps to 6.
		return (int)Wrap(Mathf.Round(wheelAngle / (360f / SliceList.Count)), SliceList.Count);
	}

	private int SliceIndexOf(WOFPrize prize)
	{
		var index = SliceList.FindIndex(slice =>
		{
			var wofSlice = slice as WOFSlice;
			return wofSlice != null && wofSlice.Prize != null && wofSlice.Prize.Position == prize.Position;
		});
		// A prize no slice shows falls back to its Position wrapped into range.
		return index >= 0 ? index : (int)Wrap(prize.Position, SliceList.Count);
	}

	private static float Wrap(float value, float length)
	{
		// Unlike %, this stays in [0, length) for negative values too, so Wrap(-90, 360) is 270.
		return value - Mathf.Floor(value / length) * length;
	}
}
