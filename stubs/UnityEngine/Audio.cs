// Stand-in for the Unity engine: AudioSource and AudioClip. Nothing is heard: a source "plays" its clip for the clip's length in real time.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		// No sound data is loaded: a clip has the size it is given, else none.
		public int samples { get; internal set; }
		public int channels { get; internal set; } = 1;
		public int frequency { get; internal set; } = 44100;
		public float length => (float)samples / frequency;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public bool loop;
		bool playing;
		float startTime;

		float Elapsed => Time.realtimeSinceStartup - startTime;

		public bool isPlaying => playing && clip && (loop || Elapsed < clip.length);

		public float time => isPlaying ? (clip.length > 0 ? Elapsed % clip.length : 0) : 0;

		public void Play()
		{
			playing = true;
			startTime = Time.realtimeSinceStartup;
		}

		public void Stop() => playing = false;
	}
}
