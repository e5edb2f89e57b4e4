using RalsaVik.UISystem;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Custom reticle designed to show icons on interactable locations.
/// </summary>
public class IconisedReticle : GvrBasePointer
{
    /// <summary>
    /// The default icon
    /// </summary>
    public Texture defaultIcon;

    // Small internal gap between the reticle and content.
    public const float RETICLE_MIN_INNER_ANGLE = 0.0f;

    // Outer edge of the reticle, drawn as a gradient toward this angle.
    public const float RETICLE_MIN_OUTER_ANGLE = 0.5f;

    // Angle at which to expand the reticle when intersecting with content.
    public const float RETICLE_GROWTH_ANGLE = 1.5f;

    // Minimum distance of the reticle
    public const float RETICLE_DISTANCE_MIN = 0.45f;

    // Max distance for the reticle
    public float maxReticleDistance = 10.0f;

    // Number of segments making the reticle circle.
    public int reticleSegments = 20;

    // Growth speed multiplier for the reticle.
    public float reticleGrowthSpeed = 8.0f;

    // Sorting order to ensure the reticle appears in front of other objects.
    [Range(-short.MaxValue, short.MaxValue)]
    public int reticleSortingOrder = short.MaxValue;
    /// <summary>
    /// Assigned in Start from the renderer's material; UpdateDiameters and UpdateIcon write to it,
    /// so Start must run before the first Update or pointer event.
    /// </summary>
    public Material MaterialComp{private get; set;}

    /// <summary>
    /// Material inner angle
    /// </summary>
    public float ReticleInnerAngle { get; private set; }
    /// <summary>
    /// Material outer angle
    /// </summary>
    public float ReticleOuterAngle { get; private set; }
    /// <summary>
    /// Current material distance in meters
    /// </summary>
    public float ReticleDistanceInMeters { get; private set; }
    /// <summary>
    /// Reticle diameter
    /// </summary>
    public float ReticleOuterDiameter { get; private set; }

    // Returns the maximum distance at which the pointer should intersect something.
    public override float MaxPointerDistance
    {
        // The same field limits how far the pointer reaches and clamps the reticle distance in
        // SetPointerTarget and UpdateDiameters.
        get { return maxReticleDistance; }
    }

    /// <summary>
    /// Called when the reticle enters a object
    /// </summary>
    /// <param name="raycastResultResult"></param>
    /// <param name="isInteractive"></param>
    public override void OnPointerEnter(RaycastResult raycastResultResult, bool isInteractive)
    {
        if (isInteractive)
        {
            // Searches the hit object and its parents; with no ReticleIcon found,
            // ConnectIconProvider receives null and shows defaultIcon.
            ConnectIconProvider(raycastResultResult.gameObject.GetComponentInParent<ReticleIcon>());
        }
        SetPointerTarget(raycastResultResult.worldPosition, isInteractive);
    }

    /// <summary>
    /// Called every time the reticle hovers over a object
    /// </summary>
    /// <param name="raycastResultResult"></param>
    /// <param name="isInteractive"></param>
    public override void OnPointerHover(RaycastResult raycastResultResult, bool isInteractive)
    {
        SetPointerTarget(raycastResultResult.worldPosition, isInteractive);
    }

    /// <summary>
    /// Called When the reticle stops hovering over a object
    /// </summary>
    /// <param name="previousObject"></param>
    public override void OnPointerExit(GameObject previousObject)
    {
        //Disconnect the event and clean the icon
        DisconectIconProvider();
        //Reset the material
        ReticleDistanceInMeters = maxReticleDistance;
        // UpdateDiameters lerps the diameter back toward the minimum over the next frames rather
        // than snapping.
        ReticleInnerAngle = RETICLE_MIN_INNER_ANGLE;
        ReticleOuterAngle = RETICLE_MIN_OUTER_ANGLE;
    }

    /// <summary>
    /// Called on click down
    /// </summary>
    public override void OnPointerClickDown()
    {
        
    }
    
    /// <summary>
    /// Called on click up
    /// </summary>
    public override void OnPointerClickUp()
    {
        
    }

    /// <summary>
    /// Get the reticle enter and exit radius
    /// </summary>
    /// <param name="enterRadius"></param>
    /// <param name="exitRadius"></param>
    public override void GetPointerRadius(out float enterRadius, out float exitRadius)
    {
        // Inner angle 0 gives enterRadius 2 * tan(0) = 0; the raycaster treats a zero radius as a
        // plain ray and a positive one as a sphere cast.
        float inner = RETICLE_MIN_INNER_ANGLE * Mathf.Deg2Rad;
        float outer = (RETICLE_MIN_INNER_ANGLE + RETICLE_GROWTH_ANGLE) * Mathf.Deg2Rad;
        enterRadius = 2 * Mathf.Tan(inner);
        // 2 * tan(1.5°) is about 0.052. Unlike UpdateDiameters, this uses the full angle, not half
        // of it.
        exitRadius = 2 * Mathf.Tan(outer);
    }

    /// <summary>
    /// Update diameters of reticle
    /// </summary>
    public void UpdateDiameters()
    {
        ReticleDistanceInMeters =
            Mathf.Clamp(ReticleDistanceInMeters, RETICLE_DISTANCE_MIN, maxReticleDistance);

        // Clamp inner and outer angles to be above the minimum.
        if (ReticleInnerAngle < RETICLE_MIN_INNER_ANGLE)
        {
            ReticleInnerAngle = RETICLE_MIN_INNER_ANGLE;
        }
        if (ReticleOuterAngle < RETICLE_MIN_OUTER_ANGLE)
        {
            ReticleOuterAngle = RETICLE_MIN_OUTER_ANGLE;
        }

        // Grow reticle internally by lerping and then setting material property.
        float angle = 0.5f * Mathf.Deg2Rad * ReticleOuterAngle;
        // Outer angle 0.5° gives 2 * tan(0.25°) ≈ 0.0087 per meter of distance, and the
        // interactive 2.0° gives 2 * tan(1°) ≈ 0.035.
        float endDiameter = 2.0f * Mathf.Tan(angle);
        ReticleOuterDiameter =
            Mathf.Lerp(ReticleOuterDiameter, endDiameter, Time.deltaTime * reticleGrowthSpeed);
        // The diameter is scaled by distance, so the reticle covers the same visual angle at any
        // depth.
        MaterialComp.SetFloat("_Diameter", ReticleOuterDiameter * ReticleDistanceInMeters);
        MaterialComp.SetFloat("_DistanceInMeters", ReticleDistanceInMeters);
    }

    private void Awake()
    {
        // ReticleOuterDiameter starts at 0, so the reticle grows in from nothing on the first
        // frames.
        ReticleInnerAngle = RETICLE_MIN_INNER_ANGLE;
        ReticleOuterAngle = RETICLE_MIN_OUTER_ANGLE;
    }

    protected override void Start()
    {
        base.Start();

        Renderer rend = GetComponent<Renderer>();
        rend.sortingOrder = reticleSortingOrder;
        // Renderer.material returns a per-renderer instance, so the property writes here leave the
        // shared material untouched.
        MaterialComp = rend.material;

        CreateReticleVertices();
    }

    private void Update()
    {
        UpdateDiameters();
    }

    /// <summary>
    /// Set the reticle position to a world position
    /// </summary>
    /// <param name="target"></param>
    /// <param name="interactive"></param>
    /// <returns></returns>
    private bool SetPointerTarget(Vector3 target, bool interactive)
    {
        if (PointerTransform == null)
        {
            Debug.LogWarning("Cannot operate on a null pointer transform");
            return false;
        }

        // Local z is the depth along the pointer's forward axis, not the straight-line distance to
        // the hit.
        Vector3 targetLocalPosition = PointerTransform.InverseTransformPoint(target);

        ReticleDistanceInMeters = Mathf.Clamp(targetLocalPosition.z, RETICLE_DISTANCE_MIN, maxReticleDistance);

        if (interactive)
        {
            ReticleInnerAngle = RETICLE_GROWTH_ANGLE;
            // Interactive targets get a ring from 1.5° to 2.0°. Non-interactive ones return to the
            // minimum.
            ReticleOuterAngle = RETICLE_GROWTH_ANGLE + RETICLE_MIN_OUTER_ANGLE;
        }
        else
        {
            ReticleInnerAngle = RETICLE_MIN_INNER_ANGLE;
            ReticleOuterAngle = RETICLE_MIN_OUTER_ANGLE;
        }

        return true;
    }

    /// <summary>
    /// Create the reticle vertices
    /// </summary>
    private void CreateReticleVertices()
    {
        Mesh mesh = new Mesh();
        gameObject.AddComponent<MeshFilter>();
        GetComponent<MeshFilter>().mesh = mesh;

        int segments = reticleSegments;
        // One centre vertex plus one rim vertex per segment, for example 21 vertices for 20
        // segments.
        int vertexCount = segments + 1;

        Vector3[] vertices = new Vector3[vertexCount];
        Vector2[] uv = new Vector2[vertexCount];

        uv[0] = new Vector2(0.5f, 0.5f);
        vertices[0] = new Vector3(0, 0, 0);
        for (int i = 1; i < vertexCount; i++)
        {
            // i runs from 1 to segments, so the last rim vertex sits at 2π, the same place as
            // angle 0.
            float angle = ((float) i / segments) * 2 * Mathf.PI;
            float x = Mathf.Sin(angle);
            float y = Mathf.Cos(angle);
            // Maps the unit circle's -1..1 range onto 0..1 texture space, with the centre at 0.5.
            uv[i] = new Vector2((x + 1) * 0.5f, (y + 1) * 0.5f);
            vertices[i] = new Vector3(x, y, 0);
        }

        // One triangle of three indices per segment, for example 60 indices for 20 segments.
        int indexCount = segments * 3;
        int[] triangles = new int[indexCount];

        int index = 0;
        for (int i = 1; i < segments; i++)
        {
            // Fan triangles around centre vertex 0. The i, i + 1, 0 order sets the winding and so
            // which side faces the camera.
            triangles[index++] = i;
            triangles[index++] = i + 1;
            triangles[index++] = 0;
        }
        // The closing triangle joins the last rim vertex back to the first.
        triangles[index++] = vertexCount - 1;
        triangles[index++] = 1;
        triangles[index++] = 0;

        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = uv;
        mesh.RecalculateBounds();
    }

    private ReticleIcon currentIconProvider;

    /// <summary>
    /// Handle the update of the icon
    /// </summary>
    /// <param name="iconProvider"></param>
    /// <param name="icon"></param>
    private void UpdateIcon(ReticleIcon iconProvider, Texture icon)
    {
        // The provider argument is there only to match ReticleIconDelegate.
        MaterialComp.SetTexture("_MainTex", icon);
    }

    /// <summary>
    /// Disconnect current 
    /// </summary>
    private void DisconectIconProvider()
    {
        if (currentIconProvider != null)
        {
            // Unsubscribing before the reference is dropped stops the previous target's icon
            // changes from repainting the reticle.
            currentIconProvider.OnIconChanged -= UpdateIcon;
        }
        currentIconProvider = null;
        UpdateIcon(null, null);
    }
    
    /// <summary>
    /// Sets the new icon provider and connects the event to update the icon if the one in the target is null
    /// it will use the default icon
    /// </summary>
    /// <param name="iconProvider"></param>
    private void ConnectIconProvider(ReticleIcon iconProvider)
    {
        // Disconnecting first keeps a repeated enter from subscribing UpdateIcon twice.
        DisconectIconProvider();
        currentIconProvider = iconProvider;

        if (iconProvider != null)
        {
            iconProvider.OnIconChanged += UpdateIcon;
            // The event fires only on later changes, so the current icon is pushed right away.
            UpdateIcon(iconProvider, iconProvider.Icon);
        }
        else
        {
            UpdateIcon(null, defaultIcon);
        }    
    }
}
