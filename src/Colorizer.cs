/*
 * Whenever TintColor changes, it is written to _TintColor on every child renderer's material that
 * has that property, keeping each material's own alpha. The first child Light found also gets the
 * colour. This runs in edit mode too.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class Colorizer : MonoBehaviour
{
    public Color TintColor;
    private Color oldColor;
    public Boolean UseInstanceWhenNotEditorMode = true;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (oldColor != TintColor)
        {
            ChangeColor(gameObject, TintColor);
        }
        oldColor = TintColor;
    }

    private void ChangeColor(GameObject effect, Color color)
    {
        var renderers = effect.GetComponentsInChildren<Renderer>();
        foreach (var renderer in renderers)
        {
            Material material;
            // In play mode, renderer.material gives each renderer its own copy, so the shared
            // asset is left alone. In the editor, the shared asset itself is edited.
            if (UseInstanceWhenNotEditorMode && Application.isPlaying)
            {
                material = renderer.material;
            }
            else
            {
                material = renderer.sharedMaterial;
            }
            if (material == null || !material.HasProperty("_TintColor"))
                continue;
            // Color is a struct, so changing alpha here leaves TintColor untouched.
            color.a = material.GetColor("_TintColor").a;
            material.SetColor("_TintColor", color);
        }
        var light = effect.GetComponentInChildren<Light>();
        if (light != null)
            light.color = color;
    }
}
