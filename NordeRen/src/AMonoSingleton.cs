namespace NordeRen {
	/// <summary>
	/// Lazily created singleton base; T must be the deriving type so Instance returns it without a
	/// cast at call sites.
	/// </summary>
	public class AMonoSingleton<T> : UnityEngine.MonoBehaviour where T : AMonoSingleton<T> {

		protected bool initialized;
 
		private static T instance;
        public AMonoSingleton() { }

        protected virtual bool DontDOnLoad
		{
			get
			{
				return false;
			}
		}

		public static bool Exist
		{
			get
			{
				return instance != null;
			}
		}

		public static T Instance
		{
			get
			{
				if (instance == null) {
					Create ();
				} 
				return instance;
			}
		}

		protected static void Create(){
			var go = new UnityEngine.GameObject();
			go.name = typeof(T).Name;
			instance = go.AddComponent(typeof(T)) as T;

			// Every lazily created manager is handed to the NordeRen instance, so asking for NordeRen's
			// own Instance first creates NordeRen too.
			AMonoSingleton<NordeRen>.Instance.RegisterManager (go);	
		}

		// Without this, Destroy(someObject) inside a manager would bind to Destroy(bool) above through
		// Object's implicit bool and destroy the manager itself.
		public static new void Destroy(UnityEngine.Object obj) { UnityEngine.Object.Destroy(obj); }

		public static void Destroy(bool immediate = false) {
			if(instance!=null && instance.gameObject!=null){
				if(immediate){
					UnityEngine.Object.DestroyImmediate(instance.gameObject);
				}else{
                    UnityEngine.Object.Destroy(instance.gameObject);
				}
			}
            // Cleared even when nothing was destroyed, so the next Instance access builds a fresh
            // object.
            instance = null;
		}

		/// <summary>
		/// The first instance to wake wins; any later duplicate destroys its whole GameObject, not
		/// just the component.
		/// </summary>
		void Awake(){
			if (instance == null) {
                if (!initialized) {
                    Init();
                }
				instance = this as T;
			} else if (instance != this) {
				UnityEngine.Object.Destroy (this.gameObject);
			}
		}

		void OnDestroy(){
			if (instance == this) {
				instance = null;
			}
		}

		/// <summary>
		/// Subclasses overriding this must call base, or the object is neither kept across scenes
		/// nor marked initialized.
		/// </summary>
		protected virtual void Init(){
			if (DontDOnLoad) {
				DDOnLoad.Add (this.gameObject);
			}
			initialized = true;
		}

		public virtual void StartUp(){
		}
	}
}
