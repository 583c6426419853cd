/*
 * Attaches at most one component per GameObject, and that component's Awake keeps the object alive
 * across scene loads.
 */
namespace NordeRen {
	using UnityEngine;

	public class DDOnLoad : MonoBehaviour {
	    public DDOnLoad() {}

		public static void Add(GameObject go)
		{
			if (go.GetComponent<DDOnLoad> () != null) {
				return;
			}

			go.AddComponent<DDOnLoad> ();
		}
		
		public void Awake()
		{
			DontDestroyOnLoad (gameObject);
		}
	}
}
