// Stand-in for Unity's UI components (UnityEngine.UI: Selectable, Button, Image, Text): plain, nothing drawn.
// A Button invokes onClick when the event system sends it a pointer click.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour { }

    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class Selectable : MonoBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Image m_Image;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        // The button's own graphic: the Image on its object unless one was assigned.
        public Image image { get { return m_Image; } set { m_Image = value; } }

        protected virtual void Awake()
        {
            if (m_Image == null) m_Image = GetComponent<Image>();
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable) m_OnClick.Invoke();
        }
    }
}
