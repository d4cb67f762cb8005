using System.Collections.Generic;
using TaldaRio;
using UnityEngine;

/// The shader parameters of the renderer on this object: its preset, and parameters set one by one (applied once marked dirty)
public class CustomShader : MonoBehaviour
{
	public enum ParamType
	{
		Float,
		Color
	}

	public class CustomParam
	{
		public readonly string Name;
		public readonly ParamType Type;
		public readonly object Value;

		public CustomParam(string name, ParamType type, object value)
		{
			Name = name;
			Type = type;
			Value = value;
		}
	}

	private readonly Dictionary<string, CustomParam> customParams = new Dictionary<string, CustomParam>();

	public ShaderPreset Preset { get; set; }

	public bool Dirty { get; set; }

	public void SetPreset(ShaderPreset preset)
	{
		Preset = preset;
		Dirty = true;
	}

	public void SetParam(CustomParam param)
	{
		customParams[param.Name] = param;
	}
}
