using UnityEngine;

/// Spawns a shine (ShinePrefab) at a random point of this object every SpawnInterval seconds; each lives ShineLifetime
/// seconds, drawn just above baseOrderInLayer
public class ShineSpawner : MonoBehaviour
{
	public GameObject ShinePrefab;
	public float SpawnInterval = 0.5f;
	public float ShineLifetime = 1f;
	public int baseOrderInLayer;

	private float nextSpawn;

	void Update()
	{
		if (ShinePrefab == null || Time.time < nextSpawn)
		{
			return;
		}
		nextSpawn = Time.time + SpawnInterval;
		var shine = Instantiate(ShinePrefab);
		shine.transform.parent = transform;
		shine.transform.localPosition = new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f), 0f);
		foreach (var shineRenderer in shine.GetComponentsInChildren<Renderer>())
		{
			shineRenderer.sortingOrder = baseOrderInLayer + 1;
		}
		Destroy(shine, ShineLifetime);
	}
}
