// Stand-in for the engine: UI components (graphics, text, button, toggle); drawing is not done, state is kept.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>A visible UI element; raycastTarget makes the event system hit it.</summary>
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    /// <summary>Shows a sprite: overrideSprite.</summary>
    public class Image : Graphic
    {
        public Sprite overrideSprite { get; set; }
    }

    /// <summary>A text label.</summary>
    public class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
    }

    /// <summary>Runs onClick on a pointer click or a submit.</summary>
    public class Button : MonoBehaviour, IPointerClickHandler, ISubmitHandler
    {
        /// <summary>The click event type.</summary>
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            onClick.Invoke();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            onClick.Invoke();
        }
    }

    /// <summary>An on/off switch that flips on a pointer click.</summary>
    public class Toggle : MonoBehaviour, IPointerClickHandler
    {
        public bool isOn { get; set; }

        public void OnPointerClick(PointerEventData eventData)
        {
            isOn = !isOn;
        }
    }
}
