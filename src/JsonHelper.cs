/*
 * Wraps arrays in an object with an Items field, because JsonUtility cannot read or write a bare
 * top-level array.
 */
using System;
using UnityEngine;

// Handles arrays of JSON values.
public static class JsonHelper
{
    public static T[] FromJson<T>(string json)
    {

        try {
            // Input must have the shape {"Items":[...]}.
            Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(json);
            return wrapper.Items;
        } catch {
            // Logs at most the first 25 characters, and Math.Min keeps Substring in bounds for
            // short input. On failure the method returns null.
            HUD.Log("Problem with the JSON index request!" + (json == null ? string.Empty : json.Substring(0, Math.Min(25, json.Length))));
            return null;
        }
    }

    public static string ToJson<T>(T[] array)
    {
        Wrapper<T> wrapper = new Wrapper<T>();
        wrapper.Items = array;
        return JsonUtility.ToJson(wrapper);
    }

    [Serializable]
    private class Wrapper<T>
    {
        public T[] Items;
    }
}
