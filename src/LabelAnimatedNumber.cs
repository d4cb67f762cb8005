/*
 * SetNextValue starts a count from the value now shown to the new one. Update then moves it
 * forward each frame and calls OnNextValueFinished when it reaches the target. ForceValue stops
 * any count and shows its value at once.
 */
using System;
using TaldaRio;
using UnityEngine;

/// A number shown by the tk2dTextMesh on this object that counts to each new value over Duration seconds
public class LabelAnimatedNumber : MonoBehaviour
{
	public float Duration = 1f;

	public Action OnNextValueFinished;
	public Action OnValueUpdated;

	private tk2dTextMesh label;
	private long from;
	private long to;
	private long current;
	private float elapsed;
	private bool counting;

	public void ForceValue(long value)
	{
		counting = false;
		ShowValue(value);
	}

	public void SetNextValue(long value)
	{
		// The count starts from the value on screen, so a new target set during a count carries on
		// from where the count stands.
		from = current;
		to = value;
		elapsed = 0f;
		counting = true;
	}

	void Update()
	{
		if (!counting)
		{
			return;
		}
		elapsed += Time.deltaTime;
		// Progress is linear and clamped to 0..1, and a Duration of zero or less jumps straight to
		// the target. For example, counting from 100 to 200 with Duration 1 shows 125 after 0.25
		// s.
		var t = Duration > 0f ? Mathf.Clamp01(elapsed / Duration) : 1f;
		ShowValue(from + (long)Math.Round((to - from) * (double)t));
		if (t >= 1f)
		{
			counting = false;
			if (OnNextValueFinished != null)
			{
				OnNextValueFinished();
			}
		}
	}

	private void ShowValue(long value)
	{
		current = value;
		// The text mesh is looked up when first needed and again while it is missing.
		if (!label)
		{
			label = GetComponent<tk2dTextMesh>();
		}
		if (label)
		{
			label.text = value.ToStringLocale();
		}
		if (OnValueUpdated != null)
		{
			OnValueUpdated();
		}
	}
}
