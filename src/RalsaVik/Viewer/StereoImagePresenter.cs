using System;
using UnityEngine;

namespace RalsaVik.Viewer {
    [RequireComponent(typeof(Renderer))]
    public class StereoImagePresenter : MonoBehaviour {
        public enum StereoImageType {
            FullFront,
            FullBack,
            RightEye,
            LeftEye
        }

        [SerializeField] StereoImageType imageType;

        /// <summary>
        /// When set, this component never subscribes, and cards must arrive through PresentCard.
        /// </summary>
        [SerializeField] bool manualUpdate;
        [SerializeField] bool cloneMaterial;
        Vector2[] uvs;

        protected Material imageMaterial;
        DataRetrieving.CardImage activeCard;

        /// <summary>
        /// Set this to use the larger textures
        /// </summary>
        bool m_useFullRes;
        public bool UseFullRes {
            get {
                return m_useFullRes;
            }
            set {
                // Changing the value redraws the current card at once. Setting the same value does
                // nothing.
                if (m_useFullRes != value) {
                    m_useFullRes = value;
                    //Reload texture
                    PresentCardImage(activeCard);
                }
            }
        }

        void Awake() {
            // Renderer.material already returns a per-renderer instance. With cloneMaterial, one
            // more copy is made and assigned back, so the renderer and imageMaterial share that
            // copy.
            if (imageMaterial == null) {
                imageMaterial = GetComponent<Renderer>().material;
                if (cloneMaterial) {
                    imageMaterial = new Material(imageMaterial);
                    GetComponent<Renderer>().material = imageMaterial;
                }
            }
        }

        void OnEnable() {
            if (!manualUpdate) {
                StereoDisplay.Instance.OnCardPresented += PresentCard;
            }
        }

        void OnDisable() {
            if (!manualUpdate) {
                StereoDisplay.Instance.OnCardPresented -= PresentCard;
            }
        }

        public void PresentCard(DataRetrieving.Card card) {
            // A null card is ignored, so the previous image stays on screen.
            if (card != null) {
                PresentCardImage(card.StereoImage);
            }
        }

        void PresentCardImage(DataRetrieving.CardImage cardImage) {
            activeCard = cardImage;
            // The UVs are set before the texture, so the new image shows with its own area.
            SetPanes(activeCard);
            PresentCardTexture(activeCard);
        }

        /// <summary>
        /// Attaches a texture given a particular content availability
        /// </summary>
        protected void PresentCardTexture(DataRetrieving.CardImage card) {
            // If the content is not yet Assigned, the current texture or HoldTexture is drawn now.
            // The card is drawn again on its next update, but only if it is still the active card
            // by Sha. The handler removes itself after that single update.
            if ((card != null) && (card.Availability != DataRetrieving.ContentAvailability.Assigned)) {
                Action<DataRetrieving.CardImage> handler = null;
                handler = delegate (DataRetrieving.CardImage updated) {
                    if (updated.Sha == activeCard.Sha) {
                        DrawTexture(card);
                    }
                    card.OnUpdated -= handler;
                };
                card.OnUpdated += handler;
            }
            DrawTexture(card);
        }

        /// <summary>
        /// Sets the desited mainTexture on the material of the renderer component
        /// </summary>
        protected virtual void DrawTexture(DataRetrieving.CardImage cardImage) {
            imageMaterial.mainTexture = DesiredTexture(cardImage);
        }

        /// <summary>
        /// Returns the desired texture. If it is null returns a generic texture for desired masking
        /// </summary>
        protected Texture DesiredTexture(DataRetrieving.CardImage cardImage) {
            Texture desiredTex = null;
            if (cardImage != null) {
                // RawTex is used only when full resolution is requested and the card is marked
                // crisp. In every other case FilteredTex is used.
                desiredTex = UseFullRes && cardImage.crisp ? cardImage.RawTex : cardImage.FilteredTex;
            }
            // A missing texture falls back to HoldTexture, so SmoothTextureProvider.Instance must
            // exist by then.
            return desiredTex ?? SmoothTextureProvider.Instance.HoldTexture;
        }

        /// <summary>
        /// Individually sets the Border or Center uvs from the cardImage into the surface
        /// so they are depicted accordingly to the area defined by the user
        /// </summary>
        protected void SetPanes(DataRetrieving.CardImage cardImage) {
            if (cardImage == null) return;

            // Each eye pane spans from its outer border to the center line, and both share the
            // front top and bottom borders.
            if (imageType == StereoImageType.LeftEye) {
                SetPane(gameObject, new Vector2(cardImage.frontLeftBorder, cardImage.frontBottomBorder), new Vector2(cardImage.frontLeftCenter, cardImage.frontTopBorder));
            } else if (imageType == StereoImageType.RightEye) {
                SetPane(gameObject, new Vector2(cardImage.frontRightCenter, cardImage.frontBottomBorder), new Vector2(cardImage.frontRightBorder, cardImage.frontTopBorder));
            } else if (imageType == StereoImageType.FullFront) {
                SetPane(gameObject, new Vector2(cardImage.frontLeft, cardImage.frontBottom), new Vector2(cardImage.frontRight, cardImage.frontTop));
            } else if (imageType == StereoImageType.FullBack) {
                SetPane(gameObject, new Vector2(cardImage.backLeft, cardImage.backBottom), new Vector2(cardImage.backRight, cardImage.backTop));
            }
        }

        /// <summary>
        /// Sets a quad properly so the surface can be uv-ed accoridngly to the
        /// referenced size of a given texture
        /// </summary>
        void SetPane(GameObject pane, Vector2 uv0, Vector2 uv1) {
            // Vertices 0 and 1 take opposite corners and 2 and 3 the mixed ones. For example, uv0
            // (0.1, 0.2) and uv1 (0.5, 0.9) give (0.5, 0.2) and (0.1, 0.9). The mesh needs at
            // least four UVs in that layout.
            Mesh mesh = pane.GetComponent<MeshFilter>().mesh;
            if (mesh == null || mesh.uv == null || mesh.uv.Length == 0) {
                return;
            }
            uvs = mesh.uv;
            uvs[0] = uv0;
            uvs[1] = uv1;
            uvs[2] = new Vector2(uv1.x, uv0.y);
            uvs[3] = new Vector2(uv0.x, uv1.y);
            mesh.uv = uvs;
        }
    }
}
