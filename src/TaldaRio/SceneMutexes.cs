/*
 * Owns one SimpleMutex per named scene condition: minigame, camera freeze, input blocking and
 * reconnect. Each is exposed through an instance property and a static property that reaches the
 * instance held by GameClient.Instance.Mutexes.
 */
using TaldaRio.Jobs;
namespace TaldaRio
{
	public class SceneMutexes
	{
		/// <summary>
		/// These strings become each mutex's Name, which appears in its log lines.
		/// </summary>
		public const string MINIGAME_MUTEX_NAME = "MINIGAME";
		public const string CAMERA_FREEZE_MUTEX_NAME = "CAMERA_FREEZE";
		public const string BLOCK_INPUT_MUTEX_NAME = "BLOCK_INPUT";
		public const string RECONNECT_MUTEX_NAME = "RECONNECT";
		
		private readonly SimpleMutex miniGameMutex = new SimpleMutex(MINIGAME_MUTEX_NAME);
		private readonly SimpleMutex cameraFreezeMutex = new SimpleMutex(CAMERA_FREEZE_MUTEX_NAME);
		private readonly SimpleMutex blockInputMutex = new SimpleMutex(BLOCK_INPUT_MUTEX_NAME);
		private readonly SimpleMutex reconnectMutex = new SimpleMutex(RECONNECT_MUTEX_NAME);

		public static SimpleMutex MiniGameMutexStatic
		{
			get
			{
				// Yields null rather than throwing when GameClient.Instance tests false, so
				// callers must null-check. This accessor reads the field directly, while the other
				// static ones go through the instance property, with the same result.
				return !GameClient.Instance ? null : GameClient.Instance.Mutexes.miniGameMutex;
			}
		}
		
		public SimpleMutex MiniGameMutex
		{
			get
			{
				return miniGameMutex;
			}
		}

		public static SimpleMutex CameraFreezeMutexStatic
		{
			get
			{
				return !GameClient.Instance ? null : GameClient.Instance.Mutexes.CameraFreezeMutex;
			}
		}
		
		public SimpleMutex CameraFreezeMutex
		{
			get
			{
				return cameraFreezeMutex;
			}
		}
		public static SimpleMutex BlockInputMutexStatic
		{
			get
			{
				return !GameClient.Instance ? null : GameClient.Instance.Mutexes.BlockInputMutex;
			}
		}

		public SimpleMutex BlockInputMutex
		{
			get
			{
				return blockInputMutex;
			}
		}

		public static SimpleMutex ReconnectMutexStatic
		{
			get
			{
				return !GameClient.Instance ? null : GameClient.Instance.Mutexes.ReconnectMutex;
			}
		}

		public SimpleMutex ReconnectMutex
		{
			get
			{
				return reconnectMutex;
			}
		}
 	}
}
