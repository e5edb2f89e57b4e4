/*
 * Joins the first path with each of the others in turn using Path.Combine, so the segments are
 * chained left to right.
 */
using System.IO;
using UnityEngine;

public class CombineHelper
{
    public static string CombinePaths(string first, params string[] others)
    {
        string result = first;
        foreach (string path in others)
        {
            result = Path.Combine(result, path);
        }
        return result;
    }
}
