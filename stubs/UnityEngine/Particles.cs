// Stand-in for the Unity engine: ParticleSystem (with its renderer) and the legacy ParticleEmitter (nothing is emitted).
namespace UnityEngine
{
	[RequireComponent(typeof(ParticleSystemRenderer))]
	public class ParticleSystem : Component
	{
	}

	public class ParticleSystemRenderer : Renderer
	{
	}

	public class ParticleEmitter : Component
	{
	}
}
