/*
 * Queues text messages and plays each one by sliding this node from a start marker to an end
 * marker. There it speaks the message in a bubble, then slides back. OnUpdate takes the next
 * message only when no cycle is running. isAnimating covers the whole show-and-hide cycle and
 * clears only when the return move ends. With MaxPendingPalomas at 0 nothing is queued: a message
 * shows at once if the node is idle and is dropped otherwise.
 */
using TaldaRio;
using TaldaRio.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// walk and text feedback
public class WOFPaloma : Node
{
	public float AnimationTime = 0.4f;

	public int MaxPendingPalomas = 2;

	public struct EPendingPalomaMessage
	{
		public readonly string Message;
		public readonly Transform Position;

		public EPendingPalomaMessage(string message, Transform position)
		{
			Message = message;
			Position = position;
		}
	}

	private Transform palomaStart;
	private Transform palomaEnd;

	private bool isAnimating = false;
	private bool isHiding = false;

	private Queue<EPendingPalomaMessage> pendingMessages = new Queue<EPendingPalomaMessage>();

	protected override void OnAwake()
	{
		base.OnAwake();

		// Both markers are looked up under the parent, not under this node.
		palomaStart = GetChildWidget<Transform>("PalomaStart", transform.parent.gameObject);
		palomaEnd = GetChildWidget<Transform>("PalomaEnd", transform.parent.gameObject);

		transform.position = palomaStart.position;

		GameController.RegisterUpdateCallback(this, false);
	}

	public void Show(string message, Transform bubblePos)
	{
		// With no queue allowed, a message that arrives during a show or a hide is dropped.
		if (MaxPendingPalomas == 0 && !isHiding)
		{
			if (!isAnimating)
			{
				DoShow(new EPendingPalomaMessage(message, bubblePos));
			}
			return;
		}
				
		// The count is checked before adding, so with the default of 2, up to three messages can
		// wait; any beyond that are dropped.
		if (pendingMessages.Count <= MaxPendingPalomas)
		{
			pendingMessages.Enqueue(new EPendingPalomaMessage(message, bubblePos));
		}
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();

		if (pendingMessages.Count > 0 && !isAnimating)
		{
			DoShow(pendingMessages.Dequeue());
		}
	}

	private void DoShow(EPendingPalomaMessage msg)
	{
		isAnimating = true;
		// Cancels any return move still running from the previous cycle.
		StopAllActions();
		if (palomaEnd != null)
		{
			RunAction(new NodeActionMoveTo(AnimationTime, palomaEnd.position).OnFinish(a =>
			{
				var message = msg.Message;
				var pos = msg.Position;
				// Hide runs from the speech callback, so the node leaves only after the bubble has
				// finished.
				Announcer<WOFSpeaker>.Speak(message, null, 0.5f, 0, 2, false, false, false, pos, onFinished: (announcer) => 
				{
					Hide();
				});
			}));
		}
	}

	public void Hide()
	{
		isHiding = true;
		StopAllActions();
		if (palomaStart != null)
		{
			// Both flags clear only here, which is what lets OnUpdate start the next queued
			// message.
			RunAction(new NodeActionMoveTo(AnimationTime, palomaStart.position).OnFinish(a => { isHiding = false; isAnimating = false; }));
		}
	}
}
