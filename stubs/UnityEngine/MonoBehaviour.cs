// Stand-in for the Unity engine: UnityEngine.MonoBehaviour (coroutines and invokes; magic methods are called by PlayerLoop).
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, live;

		public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);

		public void StopCoroutine(IEnumerator routine) => PlayerLoop.StopCoroutines(c => c.routine == routine);

		public void StopCoroutine(Coroutine routine) => PlayerLoop.StopCoroutines(c => c == routine);

		public void Invoke(string methodName, float time) => PlayerLoop.AddInvoke(this, methodName, time, -1);

		public void InvokeRepeating(string methodName, float time, float repeatRate) => PlayerLoop.AddInvoke(this, methodName, time, repeatRate);

		public void CancelInvoke(string methodName) => PlayerLoop.CancelInvokes(this, methodName);
	}
}
