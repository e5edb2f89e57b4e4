/*
 * Replaces the plain image swap of StereoImagePresenter with a blink: the material fades to black
 * over half of blinkDuration, the texture is switched, then it fades back to white. A card with
 * the same Sha as the previous one is shown at once without blinking.
 */
using DG.Tweening;
using UnityEngine;

namespace RalsaVik.Viewer {
    public class StereoImageBlinkPresenter : StereoImagePresenter {
        [SerializeField] float blinkDuration;
        Sequence seq;
        string previousSha;

        protected override void DrawTexture(DataRetrieving.CardImage card) {
            Texture desiredTex = DesiredTexture(card);

            //Check if the sent texture is the same
            bool sameTexture = card == null ? previousSha == string.Empty : false;
            if (card != null) {
                sameTexture = card.Sha == previousSha;
                previousSha = card.Sha;
            } else {
                previousSha = string.Empty;
            }

            //Kill previous sequences
            if (seq != null) {
                // A running blink is killed so a quick second call does not stack tweens; its
                // callback sets the texture anyway.
                seq.Kill();
            }

            if (sameTexture) {
                imageMaterial.color = Color.white;
                imageMaterial.mainTexture = desiredTex;
                return;
            }

            seq = DOTween.Sequence()
                         .Append(imageMaterial.DOColor(Color.black, blinkDuration * 0.5f))
                         .AppendCallback(() => {
                             imageMaterial.mainTexture = desiredTex;
                         })
                         .Append(imageMaterial.DOColor(Color.white, blinkDuration * 0.5f));
        }
    }
}
