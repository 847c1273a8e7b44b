/*
 * Base for components meant to exist once per type. Instance finds an existing T in the scene or
 * creates a host GameObject for one, and Awake adopts the first instance and destroys the
 * GameObject of any later one. The static fields are separate for each T, so Init runs once per
 * type.
 */
using UnityEngine;

namespace Jalvanor.Thylacine.Commons.Util
{
	public abstract class MonoSingleton<T>: MonoBehaviour where T:MonoSingleton<T>
	{	
		private static T instance;
		public static T Instance 
		{
			get 
			{
				if(!Exists)
				{
					instance = FindObjectOfType(typeof(T)) as T;
					if(instance == null)
					{
						instance = new GameObject("Singleton of " + typeof(T).Name, typeof(T)).GetComponent<T>();
					}

					if(!Initialized)
					{
						instance.Init();
					}
				}
				return instance;
			}
		}

		/// <summary>
		/// Equals(null) also catches an instance whose Unity object has been destroyed, so a
		/// destroyed singleton is looked up or recreated.
		/// </summary>
		public static bool Exists { get { return instance != null && !instance.Equals(null); } }

		private static bool initialized = false;
		public static bool Initialized
		{
			get 
			{
				return(initialized);
			}
		}

		void Awake()
		{
			T pThisInstance = this as T;

			if(!Exists)
			{
				instance = pThisInstance;	
				if(!Initialized)
				{
					Init();
				}
			}
			else if(instance != pThisInstance)
			{
				Debug.LogWarning("A second instance of " + typeof(T) + " is found: Destroying " + gameObject.name);
				Destroy(gameObject);
			}
		}	

		/// <summary>
		/// Overrides should call this base version, since it is the only place that sets the
		/// initialized flag.
		/// </summary>
		protected virtual void Init()
		{	
			if(!Initialized)
			{
				initialized = true;
				Debug.Log (this + " : " + "Init");
			}
		}
	}	
}
