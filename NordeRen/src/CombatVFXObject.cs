/*
 * Spawned combat VFX destroy themselves after the main particle system's duration, or at the end
 * of the frame when no system is assigned, and they tell the spawner where to attach.
 */
using UnityEngine;

namespace NordeRen
{
	public class CombatVFXObject : MonoBehaviour
	{
		public enum SpawnLocation
		{
			[InspectorName("Self")]
			SELF,
			[InspectorName("Opponent")]
			OPPONENT,
			[InspectorName("Arena")]
			ARENA,
		}

		public SpawnLocation location;
		public ParticleSystem mainSystem;

		void Start()
		{
			float duration = 0;

			if (mainSystem != null)
			{
				duration =  mainSystem.main.duration;
			}			

			GameObject.Destroy(gameObject,  duration);
		}

	}
}
