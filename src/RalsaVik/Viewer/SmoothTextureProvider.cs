/*
 * Keeps a pool of mipmapped render textures and copies a source texture into a free one through a
 * material, so callers get a trilinear-filtered version. The first asset to be enabled builds the
 * pool and becomes Instance; SmoothTexture marks its texture used until Unload(tex) frees it for
 * reuse, and grows the pool when no entry is free.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalsaVik.Viewer {

    [CreateAssetMenu(menuName = "CALNELIA/SmoothTextureProvider")]
    public class SmoothTextureProvider : ScriptableObject {
        /// <summary>
        /// Set only by the first asset enabled; later ones leave it and build no pool.
        /// </summary>
        static SmoothTextureProvider _instance = null;
        /// <summary>
        /// Singleton instance for the SmoothTextureProvider
        /// </summary>
        public static SmoothTextureProvider Instance { get { return _instance; } }

        public Texture2D HoldTexture { get { return holdTexture; } }

        [SerializeField] Texture2D holdTexture;
        [SerializeField] Material copyingMaterial;

        /// <summary>
        /// Textures created up front; ReusableTexture adds more when all of these are in use.
        /// </summary>
        [SerializeField] int textureBufferSize = 10;
        [SerializeField] int textureSize = 512; //512 is more than enough
        List<CachedRenderTexture> renderTextures;

        void OnEnable() {
            if (_instance == null) {
                _instance = this;
                renderTextures = new List<CachedRenderTexture>();
                for (int i = 0; i < textureBufferSize; i++) {
                    renderTextures.Add(new CachedRenderTexture(GenerateSmoothTexture()));
                }
            }
        }

        public Texture SmoothTexture(Texture tex) {
            RenderTexture smoothTex = ReusableTexture();

            // Drawing targets the active render texture, so it is set here and reset to null
            // afterwards, and the matrix push and pop keep the pixel matrix from reaching later GL
            // drawing.
            RenderTexture.active = smoothTex;
            GL.PushMatrix();

            var dst = new Rect(0, 0, smoothTex.width, smoothTex.height);
            // Top 0 and bottom height make dst cover the whole target in pixel units, e.g. 512 by
            // 512.
            GL.LoadPixelMatrix(0, dst.width, dst.height, 0);
            Graphics.DrawTexture(dst, tex, copyingMaterial);

            GL.PopMatrix();
            RenderTexture.active = null;

            return smoothTex;
        }

        /// <summary>
        /// Destroys the free entries, marks every entry free and then empties the list; textures
        /// still in use stay with their holders. The next request creates a new texture.
        /// </summary>
        public void Unload() {
            if (renderTextures != null) {
                foreach (var rt in renderTextures) {
                    if (!rt.isUsed) Destroy(rt.texture);
                    rt.isUsed = false;
                }
                renderTextures.Clear();
            }
        }

        /// <summary>
        /// Frees a texture for reuse without destroying it; null, or a texture not in the pool, is
        /// ignored.
        /// </summary>
        public void Unload(RenderTexture tex) {
            if (tex == null) {
                return;
            }
            if (renderTextures != null) {
                var cached = renderTextures.Find(entry => { return entry.texture == tex; });
                if (cached != null) {
                    cached.isUsed = false;
                }
            }
        }

        RenderTexture GenerateSmoothTexture() {
            RenderTexture smoothTex = new RenderTexture(textureSize, textureSize, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
            // Mipmaps are rebuilt after each draw, and trilinear filtering blends between them,
            // which gives the smoothing.
            smoothTex.autoGenerateMips = true;
            smoothTex.useMipMap = true;
            smoothTex.filterMode = FilterMode.Trilinear;
            smoothTex.anisoLevel = 0;
            smoothTex.Create();

            return smoothTex;
        }

        RenderTexture ReusableTexture() {
            // Takes the first free entry in list order.
            var cached = renderTextures.Find(entry => { return !entry.isUsed; });
            if (cached == null) {
                cached = new CachedRenderTexture(GenerateSmoothTexture());
                renderTextures.Add(cached);
            }
            cached.isUsed = true;
            return cached.texture;
        }
    }

    public class CachedRenderTexture {
        public RenderTexture texture;
        public bool isUsed;

        public CachedRenderTexture(RenderTexture tex) {
            texture = tex;
            isUsed = false;
        }
    }
}
