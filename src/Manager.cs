using System.Collections.Generic;
using UnityEngine;

namespace Common.Managers
{
    /// <summary>
    /// A manager registers itself by its type when the engine wakes it, and the engine's Start
    /// calls Init, so every manager on the object is registered before any Init runs.
    /// </summary>
    public class Manager : MonoBehaviour
    {
        private static Dictionary<System.Type, Manager> typeToManager = new Dictionary<System.Type, Manager>();

        public static T Get<T>() where T : Manager
        {
            return (T)typeToManager[typeof(T)];
        }

        public virtual void Init()
        {
        }

        void Awake()
        {
            typeToManager[GetType()] = this;
        }

        void Start()
        {
            Init();
        }
    }
}
