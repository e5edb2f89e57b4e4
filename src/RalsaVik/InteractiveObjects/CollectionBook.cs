/*
 * Shows one cards collection as a book: its title, an "available/max" counter and a stack of
 * slides whose thickness follows the number of available cards. SetCollection moves the book's
 * subscription from the previous collection to the new one and redraws at once. After that, every
 * OnCollectionUpdated call redraws it. Optionally it loads the first available card and shows it
 * on the presenter at full resolution. OnDestroy drops the subscription.
 */
using TMPro;
using UnityEngine;
using RalsaVik.DataRetrieving;
using RalsaVik.Viewer;

namespace RalsaVik.InteractiveObjects
{
    public class CollectionBook : MonoBehaviour
    {
        [SerializeField]
        TextMeshPro[] titleDisplays;
        [SerializeField]
        TextMeshPro[] counterDisplays;

        [SerializeField]
        Transform slidesStack;
        [SerializeField]
        Transform stackFront;
        [SerializeField]
        Transform frontCard;

        [SerializeField]
        StereoImagePresenter presenter;

        // The collection whose updates this book follows.
        CardsCollection shown;

        public void SetCollection(CardsCollection collection, bool withDisplay)
        {
            // Only the collection set last updates the book.
            if (shown != null)
            {
                // Unsubscribes from the previous collection first, so only the collection set last
                // can trigger redraws.
                shown.OnCollectionUpdated -= UpdateVisuals;
            }
            shown = collection;
            if (collection != null)
            {
                UpdateVisuals(collection);
                collection.OnCollectionUpdated += UpdateVisuals;

                if (withDisplay)
                {
                    // Find returns the first card that reports itself available, or null, in which
                    // case nothing is shown.
                    var availableCard = collection.Cards.Find(c => c.IsAvailable());
                    if (availableCard != null)
                    {
                        // Protect is called on the image before loading starts, and the card is
                        // presented in the load callback once loading finishes.
                        availableCard.StereoImage.Protect();
                        availableCard.Load(true, c => PresentCard(c));
                    }
                }
            }
            else
            {
                UpdateVisuals(null);
            }
        }

        private void OnDestroy()
        {
            if (shown != null)
            {
                shown.OnCollectionUpdated -= UpdateVisuals;
            }
        }

        private void PresentCard(Card card)
        {
            presenter.UseFullRes = true;
            presenter.PresentCard(card);
        }

        private void UpdateVisuals(CardsCollection collection)
        {
            // A null collection is drawn as empty: no stack, a blank title and a blank counter.
            int availables = collection != null ? collection.AvailableCardsCount() : 0;
            UpdateSlidesStack(availables);
            UpdateTitle(collection != null ? collection.Title : string.Empty);
            UpdateCounter(availables, collection != null ? collection.MaxCardCount : 0);
        }

        private void UpdateSlidesStack(int count)
        {
            if (slidesStack == null)
            {
                return;
            }

            // Maps the card count clamped to 0..100 onto 0..1, so 25 cards gives 0.25, and 100 or
            // more gives a full-thickness stack. Lerp from 0 to 1 leaves the value unchanged.
            float stackFactor = Mathf.Lerp(0, 1, Mathf.Clamp(count, 0, 100) / 100f);
            // Hidden when no cards are available.
            slidesStack.gameObject.SetActive(stackFactor > 0);

            RecalculateStackTexture(stackFactor);
            slidesStack.localScale = new Vector3(1, 1, stackFactor);
            // Moves the front card onto the stack's front face after rescaling, so it stays on the
            // surface as the stack changes thickness.
            frontCard.position = stackFront.position;
        }

        private void UpdateTitle(string title)
        {
            foreach (var titleDisplay in titleDisplays)
            {
                titleDisplay.text = title;
            }
        }

        private void UpdateCounter(int current, int total)
        {
            foreach (var counterDisplay in counterDisplays)
            {
                // Blank when nothing is available; otherwise for example "3/20".
                counterDisplay.text = current > 0 ? string.Format("{0}/{1}", current, total) : string.Empty;
            }
        }
        
        private void RecalculateStackTexture(float stackThickness)
        {
            // Unity's renderer material property returns a per-renderer material instance, so this
            // tiling change affects only the stack.
            var mat = slidesStack.GetComponent<MeshRenderer>().material;
            // Tiling y is set to the thickness so the slide texture repeats in proportion to the
            // scaled depth instead of stretching.
            mat.SetVector("_MainTex_ST", new Vector4(1, stackThickness, 1, 1));
        }
    }
}
