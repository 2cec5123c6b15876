/*
 * A MonoBehaviour of which one instance lives at a time. The subclass's Awake sets _instance and
 * its OnDestroy clears it. While there is none, Instance instantiates the type's prefab from
 * Resources, at the path of the type's name without its generic arity (LoadingManager<string>
 * loads "LoadingManager").
 */
using UnityEngine;

namespace Branevia.Pattern.Singleton {
    public class SingletonResourceBehaviour<T> : MonoBehaviour where T : SingletonResourceBehaviour<T> {
        private static readonly string ResourcePath = typeof(T).Name.Split('`')[0];

        protected static T _instance;

        public static T Instance {
            get {
                if (_instance == null) {
                    _instance = Instantiate(Resources.Load<T>(ResourcePath));
                }

                return _instance;
            }
        }
    }
}
