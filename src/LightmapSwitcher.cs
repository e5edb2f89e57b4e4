/*
 * Switches between the scene's baked lighting scenarios and restyles some materials and texts to
 * match. Start finds the LevelLightmapData in the scene and applies the default scenario. Each
 * ToggleLight call moves to the next scenario, wrapping at the end. Every switch loads the
 * lightmaps and updates the listed materials and texts, using dark settings only for scenario
 * index 1. OnDestroy puts the non-dark values back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class LightmapSwitcher : MonoBehaviour
{
    /// <summary>
    /// Found in Start, so ToggleLight and SetLightMode need Start to have run first.
    /// </summary>
    private LevelLightmapData LocalLevelLightmapData;

    /// <summary>
    /// Zero-based index of the current scenario, kept in the range 0 to lightingScenariosCount - 1
    /// by ToggleLight.
    /// </summary>
    private int LightingScenarioSelector;

    private int lightingScenariosCount;

    [SerializeField]
    public int DefaultLightingScenario;

    [SerializeField]
    List<Material> hideMaterials;

    [SerializeField]
    List<Material> highlightMaterials;

    [SerializeField]
    List<TextMeshPro> texts;

    /// <summary>
    /// Dark-mode values: reflectivity for the hide materials, reflectivity for the highlight
    /// materials, and alpha for the texts. Light mode uses 1 for all three.
    /// </summary>
    const float DARK_REFLECTIVITY_FACTOR = 0f;
    const float DARK_GLOW_FACTOR = 2f;
    const float DARK_TEXT_FACTOR = 0.1f;

    private void Start()
    {
        LocalLevelLightmapData = FindObjectOfType<LevelLightmapData>();
        LightingScenarioSelector = DefaultLightingScenario;
        lightingScenariosCount = LocalLevelLightmapData.lightingScenariosCount;
        SetLightMode(LightingScenarioSelector);
    }

    public void ToggleLight()
    {
        // Pre-increment, then wrap. With 3 scenarios the index goes 0 → 1 → 2 → 0.
        LightingScenarioSelector = ++LightingScenarioSelector % lightingScenariosCount;	
        SetLightMode(LightingScenarioSelector);
    }

    private void SetLightMode(int level)
    {
        // Loads by the field, not by the parameter, so callers must set LightingScenarioSelector
        // first.
        LocalLevelLightmapData.LoadLightingScenario(LightingScenarioSelector);
        UpdateMaterials(LightingScenarioSelector == 1);
        // The log shows a 1-based number, so index 0 is logged as "Lighting Scenario 1".
        HUD.Log("Lighting Scenario " + (LightingScenarioSelector + 1), false);
    }

    private void UpdateMaterials(bool darkMode)
    {
        hideMaterials.ForEach(m => m.SetFloat("_Reflectivity", darkMode ? DARK_REFLECTIVITY_FACTOR : 1));
        hideMaterials.ForEach(m => m.SetColor("_ReflectColor", darkMode ? Color.black : Color.white));

        highlightMaterials.ForEach(m => m.SetFloat("_Reflectivity", darkMode ? DARK_GLOW_FACTOR : 1));

        foreach (var t in texts)
        {
            // Color is a struct, so it is copied, changed and assigned back; only the alpha
            // changes.
            Color c = t.color;
            c.a = darkMode ? DARK_TEXT_FACTOR : 1f;
            t.color = c;
        }
    }

    void OnDestroy()
    {
        // Resets the listed materials and texts to their light-mode values when this object is
        // destroyed, so they don't stay dark.
        UpdateMaterials(false);
    }
}
