/*
 * Scales x and y linearly from the values read at Run, keeping the starting z.
 */
using UnityEngine;

namespace TaldaRio
{
	/// Scales the GameObject (or only its sprite) to the given x and y scale
	public class NodeActionScaleTo : NodeAction
	{
		private readonly float scaleX;
		private readonly float scaleY;
		private readonly bool spriteOnly;
		private tk2dBaseSprite sprite;
		private Vector3 from;

		public NodeActionScaleTo(float duration, float scale) : this(duration, scale, scale)
		{
		}

		/// <summary>
		/// spriteOnly works on the tk2d sprite's scale and leaves the transform alone.
		/// </summary>
		public NodeActionScaleTo(float duration, float scale, bool spriteOnly) : this(duration, scale, scale)
		{
			this.spriteOnly = spriteOnly;
		}

		public NodeActionScaleTo(float duration, float scaleX, float scaleY) : base(duration)
		{
			this.scaleX = scaleX;
			this.scaleY = scaleY;
		}

		protected override void OnRun()
		{
			sprite = spriteOnly ? GameObject.GetComponent<tk2dBaseSprite>() : null;
			// Without a tk2dBaseSprite on the GameObject, this falls back to the transform's local
			// scale.
			from = sprite ? sprite.scale : GameObject.transform.localScale;
		}

		protected override void Apply(float progress)
		{
			// E.g. from (2,2,1) toward 0.5 at progress 0.5 gives (1.25,1.25,1).
			var scale = LerpUnclamped(from, new Vector3(scaleX, scaleY, from.z), progress);
			if (sprite)
			{
				sprite.scale = scale;
			}
			else
			{
				GameObject.transform.localScale = scale;
			}
		}
	}
}
