/*
 * Memory and logging helpers for debugging in Unity. ResourceObject estimates a byte size for a
 * loaded texture or audio clip and caches a one-line description of it. GetLoadedResources queries
 * every loaded object of each requested type through Resources.FindObjectsOfTypeAll, wraps each
 * object in a ResourceObject, and returns the list sorted by size along with its total. The List
 * methods write name listings straight to the log instead, and measure textures with
 * Profiler.GetRuntimeMemorySize. LogException wraps a message and an optional cause in a
 * LoggedException before logging it.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Profiling;
using TaldaRio.Extensions;

namespace TaldaRio
{
	public abstract class DebugUtils
	{
		public enum ResourceType
		{
			Texture,
			AudioClip,
			Unknown
		}

		/// <summary>
		/// Snapshot of one loaded object. Every field is set once in the constructor, and Size
		/// stays 0 for anything that is neither a Texture2D nor an AudioClip.
		/// </summary>
		public struct ResourceObject
		{
			public readonly string Name;
			public readonly int Size;
			public readonly string HumanReadableSize;
			public readonly string ResourceInfo;
			public readonly ResourceType Type;

			private string cachedToString;

			public ResourceObject(UnityEngine.Object obj)
			{
				Name = obj.name;
				Size = 0;

				Texture2D texture = obj as Texture2D;
				AudioClip audio = obj as AudioClip;
				// Unity objects convert to bool, so a failed cast or a destroyed object skips the
				// branch. Texture2D is tested before AudioClip, and anything else lands in the
				// Unknown case.
				if (texture)
				{
					ResourceInfo = string.Format("w:{0} h:{1} f:{2}", texture.width, texture.height, texture.format);
					// Bits per pixel by texture format. Formats not listed fall back to 32 through
					// the default case.
					int bitsPerPixel = 32;
					switch (texture.format)
					{
						case TextureFormat.Alpha8:
						case TextureFormat.PVRTC_RGBA2:
						case TextureFormat.EAC_RG:
						case TextureFormat.EAC_RG_SIGNED:
							bitsPerPixel = 8;
							break;
						case TextureFormat.ARGB4444:
						case TextureFormat.RGB565:
						case TextureFormat.R16:
						case TextureFormat.RGBA4444:
						case TextureFormat.RHalf:
						case TextureFormat.PVRTC_RGBA4:
							bitsPerPixel = 16;
							break;
						case TextureFormat.BGRA32:
						case TextureFormat.RGHalf:
						case TextureFormat.RFloat:
						case TextureFormat.ATC_RGBA8:
						case TextureFormat.ETC2_RGBA8:
							bitsPerPixel = 32;
							break;
						case TextureFormat.RGB24:
							bitsPerPixel = 24;
							break;
						case TextureFormat.RGBAHalf:
						case TextureFormat.RGFloat:
							bitsPerPixel = 64;
							break;
						case TextureFormat.RGBAFloat:
							bitsPerPixel = 128;
							break;
						case TextureFormat.PVRTC_RGB2:
						case TextureFormat.ASTC_RGB_5x5:
						case TextureFormat.ASTC_RGBA_5x5:
							bitsPerPixel = 6;
							break;
						case TextureFormat.PVRTC_RGB4:
						case TextureFormat.ETC_RGB4:
						case TextureFormat.ATC_RGB4:
						case TextureFormat.ETC2_RGB:
						case TextureFormat.ASTC_RGB_4x4:
						case TextureFormat.ASTC_RGBA_4x4:
						case TextureFormat.ETC_RGB4_3DS:
							bitsPerPixel = 12;
							break;
						case TextureFormat.ETC2_RGBA1:
							bitsPerPixel = 13;
							break;
						case TextureFormat.EAC_R:
						case TextureFormat.EAC_R_SIGNED:
						case TextureFormat.ASTC_RGB_6x6:
						case TextureFormat.ASTC_RGBA_6x6:
							bitsPerPixel = 4;
							break;
						case TextureFormat.ASTC_RGB_8x8:
						case TextureFormat.ASTC_RGBA_8x8:
							bitsPerPixel = 2;
							break;
						case TextureFormat.ASTC_RGB_10x10:
						case TextureFormat.ASTC_RGBA_10x10:
						case TextureFormat.ASTC_RGB_12x12:
						case TextureFormat.ASTC_RGBA_12x12:
							bitsPerPixel = 1;
							break;
						default:
							bitsPerPixel = 32;
							break;
					}
					// Counts only the top level, not mip levels. A 256x256 RGB24 texture gives
					// 256*256*24/8 = 196608 bytes. The multiply comes before the divide, so 1-bit
					// formats still come out whole: 100x100 at 1 bit gives 10000/8 = 1250.
					Size = texture.width * texture.height * bitsPerPixel / 8;
					Type = ResourceType.Texture;
				}
				else if (audio)
				{
					ResourceInfo = string.Format("l:{0} c:{1}", audio.length, audio.channels);
					// Assumes 2 bytes per sample per channel: 44100 samples in stereo gives
					// 44100*2*16/8 = 176400 bytes.
					Size = audio.samples * audio.channels * 16 / 8;
					Type = ResourceType.AudioClip;
				}
				else
				{
					ResourceInfo = obj.ToString();
					Type = ResourceType.Unknown;
				}
				HumanReadableSize = Size.ToHumanReadableSize();
				// Formatted once here, so ToString does no work. A default-constructed
				// ResourceObject never runs this constructor, and its ToString returns null.
				cachedToString = string.Format("{0} {1} - Size:{2} Type:{3}", Name, ResourceInfo, HumanReadableSize, Type.ToString());
			}

			public override string ToString()
			{
				return cachedToString;
			}
		}

		public class AssertException : Exception
		{
			public AssertException(string msg) : base(msg) { }
		}

		public class LoggedException : Exception
		{
			/// <summary>
			/// When a cause is given, its full ToString, not just its message, is folded into this
			/// exception's message.
			/// </summary>
			public LoggedException(string msg, Exception exception = null) : base(exception == null ? msg : string.Format("{0} with error {1}", msg, exception)) { }
		}

		public static void Assert(string msg = null, params object[] args)
		{
		}

		public static void Assert(bool condition, string msg = null, params object[] args)
		{
		}

		public static void LogException(System.Exception e)
		{
			UnityEngine.Debug.LogException(e);
		}

		/// <summary>
		/// Throwing and catching at once gives the LoggedException a filled-in stack trace before
		/// it is passed on to UnityEngine.Debug.LogException.
		/// </summary>
		public static void LogException(string message, System.Exception exception = null)
		{
			try
			{
				throw new LoggedException(message, exception);
			}
			catch (LoggedException e)
			{
				DebugUtils.LogException(e);
			}
		}

		public static T[] GetLoadedObjects<T>() where T : UnityEngine.Object
		{
			// The as cast yields null rather than throwing if the returned array is not a T[].
			return GetLoadedObjects(typeof(T)) as T[];
		}

		public static UnityEngine.Object[] GetLoadedObjects(System.Type t)
		{
			return UnityEngine.Resources.FindObjectsOfTypeAll(t);
		}

		/// <summary>
		/// Returns one tuple per entry in typeList, in the same order: the objects sorted by
		/// ascending estimated Size, their summed Size, and the type queried. A type listed twice
		/// is queried and reported twice.
		/// </summary>
		public static List<Tuple3<List<ResourceObject>, int, System.Type>> GetLoadedResources(List<System.Type> typeList)
		{
			var ret = new List<Tuple3<List<ResourceObject>, int, System.Type>>();
			foreach (var t in typeList)
			{
				var list = new List<ResourceObject>();
				int totalSize = 0;
				var loadedObjects = GetLoadedObjects(t);
				foreach (var obj in loadedObjects)
				{
					list.Add(new ResourceObject(obj));
					// list.Last() is the ResourceObject just added, so this adds its estimate to
					// the running total.
					totalSize += list.Last().Size;
				}
				list.Sort((ResourceObject a, ResourceObject b) => {
					return a.Size.CompareTo(b.Size);
				});
				ret.Add(new Tuple3<List<ResourceObject>, int, System.Type>(list, totalSize, t));
			}
			return ret;
		}

		/// <summary> Logs textures by size and name. Useful for seeing how big everything in memory is.</summary>
		public static void ListLoadedTextures()
		{
			var array = UnityEngine.Resources.FindObjectsOfTypeAll<Texture>();
			// sort_resources orders by profiler memory, smallest first, and breaks ties by name.
			Array.Sort(array, sort_resources);
			string s = string.Empty;
			float totalSize = 0;
			//sorting for Logger purposes
			PSLog.L(CommonLogCategories.Core).Invoke(PSLog.Format("Dumping TEXTURES ===================="));
			for (int i = 0; i < array.Length; i++)
			{
				s += i.ToString() + ". " + ((UnityEngine.Object)array[i]).name + " (" + ((Texture)array[i]).width + "x" + ((Texture)array[i]).height + ") using: " + (Profiler.GetRuntimeMemorySize((UnityEngine.Object)array[i]) / 1024d).ToString("f2") + " KBytes\n";
				totalSize += Profiler.GetRuntimeMemorySize((UnityEngine.Object)array[i]);
				// True at i = 0, 300, 600 and so on, so the first chunk holds only entry 0 and
				// later chunks hold 300 entries each. These chunks go straight to
				// UnityEngine.Debug.Log, while the leftover tail goes through PSLog below.
				if (i %300 == 0)
				{
					//This is a workaround for the string length limit
					//because it literally exceedes Unity3d's debug string limit.
					UnityEngine.Debug.Log(s);
					s = string.Empty;
				}
			}
			PSLog.L(CommonLogCategories.Core).Invoke(PSLog.Format(s));
			// totalSize is in bytes, so dividing twice by 1024 reports megabytes.
			PSLog.L(CommonLogCategories.Core).Invoke(PSLog.Format(" - Total: " + (totalSize / 1024d / 1024d).ToString("f2") + " MB - Dumped TEXTURES ****"));
		}

		static int sort_resources(UnityEngine.Object a, UnityEngine.Object b)
		{
			int aSize = Profiler.GetRuntimeMemorySize(a);
			int bSize = Profiler.GetRuntimeMemorySize(b);
			// Subtraction gives the negative, zero or positive result that Comparison expects.
			// Equal sizes fall back to a culture-sensitive name comparison.
			return aSize != bSize ? aSize - bSize : string.Compare(a.name, b.name);
		}

		public static void ListLoadedAudio()
		{
			var array = UnityEngine.Resources.FindObjectsOfTypeAll(typeof(UnityEngine.AudioClip));
			string s = string.Empty;
			for (int i = 0; i < array.Length; i++)
			{
				// Unnamed objects are skipped but i still advances, so printed numbers keep their
				// array positions and can have gaps.
				if (array[i].name == string.Empty)
					continue;
				s += i.ToString() + ". " + array[i].name + "\n";
			}
			PSLog.L(CommonLogCategories.Core).Invoke(PSLog.Format(s));
		}

		public static void ListLoadedGameObjects()
		{
			var array = UnityEngine.Resources.FindObjectsOfTypeAll(typeof(UnityEngine.GameObject));
			string s = string.Empty;
			for (int i = 0; i < array.Length; i++)
			{
				// Same skip-and-number rule as ListLoadedAudio, here for GameObjects.
				if (array[i].name == string.Empty)
					continue;
				s += i.ToString() + ". " + array[i].name + "\n";
			}
			PSLog.L(CommonLogCategories.Core).Invoke(PSLog.Format(s));
		}
	}
}
