using UnityEngine;

namespace GameCommon {
/// <summary>
/// A component with one shared instance. It is made on first use on an object kept across scenes
/// (named after T), and made again if that object was destroyed (a destroyed component compares
/// equal to null).
/// </summary>
public abstract class PersistentSingleton<T> : MonoBehaviour where T : PersistentSingleton<T> {

    static T _instance;

    public static T instance {
        get {
            if (_instance == null) {
                var holder = new GameObject(typeof(T).Name);
                DontDestroyOnLoad(holder);
                _instance = holder.AddComponent<T>();
            }
            return _instance;
        }
    }
}
}
