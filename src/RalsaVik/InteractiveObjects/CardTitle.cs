/*
 * Shows the title of the card that StereoDisplay presents, and clears the text when the presented
 * card is null.
 */
using RalsaVik.DataRetrieving;
using TMPro;
using UnityEngine;

namespace RalsaVik.InteractiveObjects
{
    public class CardTitle : MonoBehaviour
    {
        TextMeshPro titleCard;

        void Awake()
        {
            // Awake runs before OnEnable, so the text component is set before the first event can
            // arrive.
            titleCard = GetComponent<TextMeshPro>();
        }

        private void OnEnable()
        {
            // Subscribes only while enabled. OnDisable removes the handler, so a disabled title no
            // longer receives events.
            StereoDisplay.Instance.OnCardPresented += CardChanged;
        }

        private void OnDisable()
        {
            StereoDisplay.Instance.OnCardPresented -= CardChanged;
        }

        private void CardChanged(Card card)
        {
            if (card != null)
            {
                titleCard.text = card.title;
            }
            else
            {
                titleCard.text = string.Empty;
            }
        }
    }
}
