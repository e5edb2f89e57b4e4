using System;
using DG.Tweening;
using UnityEngine;

namespace RalsaVik.Map {
    public class MapCardPresenter : MonoBehaviour {
        DataRetrieving.CardMap activeCard;
        [SerializeField] Renderer backMap;
        [SerializeField] Renderer forwardMap;
        [SerializeField] float animationDuration = 0.5f;
        [SerializeField] float rollUpValue = 0.8f;
        /// <summary>
        /// Flipped before each assignment, so successive cards alternate between the two renderers.
        /// Because it starts true, the first card goes to backMap.
        /// </summary>
        bool useForward;

        void Awake() {
            useForward = true;
        }

        void OnEnable() {
            // StereoDisplay.Instance must exist before this component is enabled.
            StereoDisplay.Instance.OnCardPresented += PresentCard;
        }

        void OnDisable() {
            StereoDisplay.Instance.OnCardPresented -= PresentCard;
        }

        void PresentCard(DataRetrieving.Card card) {
            if (card != null && card.Map != null) {
                PresentCardMap(card.Map);
            }
        }

        void PresentCardMap(DataRetrieving.CardMap cardMap) {
            activeCard = cardMap;
            PresentCardTexture(activeCard);
        }

        protected void PresentCardTexture(DataRetrieving.CardMap card) {
            // Until the map is Assigned, drawing waits for the card's next OnUpdated, and draws only
            // if the card is still the active one. The handler removes itself, so it runs once.
            if ((card != null) && (card.Availability != DataRetrieving.ContentAvailability.Assigned)) {
                Action<DataRetrieving.CardMap> handler = null;
                handler = delegate (DataRetrieving.CardMap updated) {
                    card.OnUpdated -= handler;
                    if (card == activeCard)
                        AttachTextureAnimating(card.MapSlices, card.Displacement);
                };
                card.OnUpdated += handler;
                return;
            }
            AttachTextureAnimating(card.MapSlices, card.Displacement);
        }

        void AttachTextureAnimating(DataRetrieving.CardMapSlice[] slices, Vector2 offset) {
            useForward = !useForward;

            // Example: a displacement of (1, 1) becomes (0.5, 0.5) here, and then y becomes 0.5 -
            // 0.5 = 0.
            offset *= 0.5f; //applying a one to one offset goes one-block too far
            offset.y = 0.5f - offset.y; //for some obscure reason offset is consistent for the following: 0.5 alters 0, 0 alters -1, 1 alters 1

            if (useForward) {
                // Exactly four slices are read, so slices must hold at least four entries.
                for (int i = 0; i < 4; i++) {
                    forwardMap.material.SetTexture("_Map" + i, slices[i].FilteredTex);
                }
                forwardMap.material.SetVector("_MapOffset", new Vector4(0.5f, 0.5f, offset.x, offset.y));
            } else {
                for (int i = 0; i < 4; i++) {
                    backMap.material.SetTexture("_Map" + i, slices[i].FilteredTex);
                }
                backMap.material.SetVector("_MapOffset", new Vector4(0.5f, 0.5f, offset.x, offset.y));
            }


            // Only forwardMap's displacement is tweened. It goes to 0 when forwardMap got the new
            // slices and to rollUpValue when backMap got them.
            forwardMap.material.DOFloat(useForward ? 0 : rollUpValue, "_Displacement", animationDuration);
        }
    }
}
