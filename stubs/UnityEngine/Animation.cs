// Stand-in for the Unity engine: legacy Animation and AnimationClip. Nothing moves: a clip played is done at once, as if zero-length.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
	}

	public class Animation : Behaviour
	{
		public AnimationClip clip;
		public bool playAutomatically = true;
		readonly List<string> clipNames = new List<string>();

		public void AddClip(AnimationClip clip, string newName)
		{
			if (!clipNames.Contains(newName))
				clipNames.Add(newName);
		}

		public bool Play() => clip != null;

		public bool Play(string animation) => clipNames.Contains(animation);

		public void PlayQueued(string animation) { }

		public void Stop() { }
	}
}
