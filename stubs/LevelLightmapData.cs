// Stand-in for the lighting-scenario switcher (LevelLightmapData): plain, no baked lightmaps; the
// scene names its scenarios and loading one makes it the current one.
using System.Collections.Generic;
using UnityEngine;

public class LevelLightmapData : MonoBehaviour
{
    /// <summary>The scene's lighting scenarios, by name (set by the scene).</summary>
    public List<string> lightingScenarios = new List<string>();
    public int currentLightingScenario = -1;

    public int lightingScenariosCount { get { return lightingScenarios.Count; } }

    public void LoadLightingScenario(int index)
    {
        string scenario = lightingScenarios[index];
        currentLightingScenario = index;
        Debug.Log("Lighting scenario " + index + " loaded: " + scenario);
    }
}
