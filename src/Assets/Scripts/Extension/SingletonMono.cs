/*
 * Generic MonoBehaviour base that gives each subclass a static Instance, found in the scene on
 * first access and cleared by Destroy.
 */
using UnityEngine;

public class SingletonMono <T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance {
        get {
            if (instance == null) {
                instance = (T)FindObjectOfType (typeof(T));
            }
            return instance;
        }
    }

    public void Destroy ()
    {
        instance = null;
    }
}
