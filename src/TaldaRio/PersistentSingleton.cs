using System;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// A singleton that lives for the whole application (DontDestroyOnLoad) and forwards the Unity lifecycle to its
    /// On* hooks. This arity only gives access to an instance that already exists, awake or not yet.
    /// </summary>
    public abstract class PersistentSingleton<T> : MonoBehaviour where T : PersistentSingleton<T>
    {
        protected static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null && Application.isPlaying)
                    instance = FindObjectOfType<T>();
                return instance;
            }
        }

        /// <summary>
        /// Fired when the singleton instance is destroyed.
        /// </summary>
        public event Action OnSingletonDestroyed;

        /// <summary>
        /// True once the application quits or this object is destroyed: no new work should start.
        /// </summary>
        protected bool IsDead { get; private set; }

        protected void Awake()
        {
            if (instance != null && instance != this)
            {
                // another copy of the scene that holds the singleton was loaded
                PSLog.W(CommonLogCategories.Core)(PSLog.Format("Duplicated singleton {0} on {1}, destroying it", typeof(T).Name, name));
                Destroy(gameObject);
                return;
            }

            instance = (T)this;
            DontDestroyOnLoad(gameObject);
            GameController.OnTravelStart += OnTravelToSceneStarted;
            OnAwake();
        }

        protected void Start()
        {
            if (instance != this)
                return;

            OnStart();
            RegisterServerCommands();
        }

        protected void OnDestroy()
        {
            IsDead = true;
            if (instance != this)
                return;

            GameController.OnTravelStart -= OnTravelToSceneStarted;
            OnShutdown();
            if (OnSingletonDestroyed != null)
                OnSingletonDestroyed();
            instance = null;
        }

        protected void OnApplicationPause(bool pauseStatus)
        {
            OnPause(pauseStatus);
        }

        protected void OnApplicationQuit()
        {
            IsDead = true;
            OnAppQuit();
        }

        protected virtual void OnAwake() { }

        protected virtual void OnStart() { }

        protected virtual void OnShutdown() { }

        protected virtual void OnPause(bool pauseStatus) { }

        protected virtual void OnAppQuit() { }

        protected virtual void OnTravelToSceneStarted(string prevScene, string newScene) { }

        /// <summary>
        /// Subscribe here to the server commands, called once the singleton has started.
        /// </summary>
        public virtual void RegisterServerCommands() { }
    }

    /// <summary>
    /// A persistent singleton that is spawned the first time it is asked for, as TSpawn says
    /// (ShowInHierarchy, HideInHierarchy, ReuseGameObject), or never (ShowInHierarchyNoSpawn).
    /// </summary>
    public abstract class PersistentSingleton<T, TSpawn> : PersistentSingleton<T> where T : PersistentSingleton<T, TSpawn>
    {
        private const string SHARED_GAME_OBJECT_NAME = "PersistentSingletons";

        public static new T Instance
        {
            get
            {
                if (PersistentSingleton<T>.Instance == null && Application.isPlaying && typeof(TSpawn) != typeof(ShowInHierarchyNoSpawn))
                {
                    Spawn();
                }
                return instance;
            }
        }

        public static T GetInstance()
        {
            return Instance;
        }

        private static void Spawn()
        {
            GameObject host = null;
            if (typeof(TSpawn) == typeof(ReuseGameObject))
            {
                host = GameObject.Find(SHARED_GAME_OBJECT_NAME);
            }
            if (host == null)
            {
                host = new GameObject(typeof(TSpawn) == typeof(ReuseGameObject) ? SHARED_GAME_OBJECT_NAME : typeof(T).Name);
            }
            // Awake sets the instance
            host.AddComponent<T>();
        }
    }
}
