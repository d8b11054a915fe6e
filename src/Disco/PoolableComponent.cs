using UnityEngine;

namespace Disco
{
	/// <summary>
	/// Base of the pooled objects: the pool calls EarlyAwake by hand when it allocates an object,
	/// then PrepareSpawn when it hands it out; Despawn returns it to its pool.
	/// </summary>
	public abstract class PoolableComponent : MonoBehaviour
	{
		public Transform selfTransform;
		public bool spawned;

		public abstract void EarlyAwake();
		public abstract void PrepareSpawn();
		public abstract void PrepareDespawn();
		public abstract void Despawn();
	}
}
