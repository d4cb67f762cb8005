using UnityEngine;

namespace TaldaRio
{
	/// A shader set-up kept as an asset (Resources), applied to a renderer through CustomShader
	public class ShaderPreset : ScriptableObject
	{
		/// <summary>
		/// Null when no ShaderPreset lies at that path under a Resources folder.
		/// </summary>
		public static ShaderPreset LoadOrNull(string resourcePath)
		{
			return Resources.Load<ShaderPreset>(resourcePath);
		}
	}
}
