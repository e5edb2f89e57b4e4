/*
 * Lets code that is not a MonoBehaviour start coroutines, by running them on one shared host
 * component that is created when first needed.
 */
using System.Collections;
using UnityEngine;

public class CoroutineRunner : MonoBehaviour
{
    private static CoroutineRunner instance;

    public static CoroutineRunner Instance
    {
        get
        {
            // Unity's null check is also true for a destroyed component, so a new host is built if
            // the old one was destroyed.
            if (instance == null)
            {
                var go = new GameObject("CoroutineRunner");
                instance = go.AddComponent<CoroutineRunner>();
                // The host survives scene loads, so running coroutines continue after a scene
                // change.
                DontDestroyOnLoad(go);
            }
            return instance;
        }
    }

    private void OnDestroy()
    {
    	StopAllCoroutines();
    }

    public static Coroutine Run(IEnumerator routine)
    {
        return Instance.StartCoroutine(routine);
    }
}
