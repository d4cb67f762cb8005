using UnityEngine;
using TaldaRio.UI.UITypes;

namespace TaldaRio
{
    /// <summary>
    /// A singleton component: the one in the scene, else one spawned on its own GameObject the first time it is asked
    /// for. An instance that comes with a scene lives as long as that scene; a spawned one lives for the whole application.
    /// </summary>
    public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null && Application.isPlaying)
                {
                    instance = FindObjectOfType<T>();
                    if (instance == null)
                    {
                        var host = new GameObject(typeof(T).Name);
                        DontDestroyOnLoad(host);
                        // Awake sets the instance
                        host.AddComponent<T>();
                    }
                }
                return instance;
            }
        }

        public static T GetInstance()
        {
            return Instance;
        }

        protected void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(this);
                return;
            }

            instance = (T)this;
            Initialize();
        }

        protected virtual void OnDestroy()
        {
            if (instance == this)
                instance = null;
        }

        /// <summary>
        /// Called once, when the instance wakes up.
        /// </summary>
        protected virtual void Initialize() { }
    }

    /// <summary>
    /// A singleton with optional features: with SingletonFeaturesUpdate it is updated by the GameController.
    /// </summary>
    public abstract class Singleton<T, TFeatures> : Singleton<T>, IUpdateHandler where T : Singleton<T, TFeatures>
    {
        protected void Start()
        {
            if (typeof(TFeatures) == typeof(SingletonFeaturesUpdate))
                GameController.RegisterUpdateCallback(this);
        }

        protected override void OnDestroy()
        {
            GameController.UnregisterUpdateCallback(this);
            base.OnDestroy();
        }

        public virtual void HandleUpdate() { }

        public virtual void HandleLateUpdate() { }

        public virtual int GetUpdateOrder()
        {
            return 0;
        }

        public virtual bool CanUpdate()
        {
            return isActiveAndEnabled;
        }
    }
}
