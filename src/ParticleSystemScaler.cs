using UnityEngine;

/// <summary>
/// Start also runs in the editor, so the scale is captured there too.
/// </summary>
[ExecuteInEditMode]
public class ParticleSystemScaler : MonoBehaviour
{
    private float oldScale;
    public float particlesScale = 1.0f;
    // Use this for initialization
    void Start()
    {
        oldScale = particlesScale;
    }

    // Update is called once per frame
    void Update()
    {
    }
}
