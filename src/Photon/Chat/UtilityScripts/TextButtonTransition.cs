using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Photon.Chat.UtilityScripts
{
    /// <summary>
    /// Simple component for "buttons" made from Text component.
    /// </summary>
    [RequireComponent(typeof (Text))]
    public class TextButtonTransition : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Color NormalColor = Color.white;
        public Color HoverColor = Color.black;


        private Text _text;
        public Selectable Selectable;


        public void Awake()
        {
            // Cached in Awake so OnEnable can use it. RequireComponent ensures the Text exists.
            this._text = this.GetComponent<Text>();
        }

        /// <summary>Called by Unity when the GameObject gets activated. Resets the color of the text.</summary>
        public void OnEnable()
        {
            // Resetting here and in OnDisable stops the hover colour from sticking when the object
            // is hidden while hovered.
            this._text.color = this.NormalColor;
        }

        /// <summary>Called by Unity when the GameObject gets disabled. Resets the color of the text.</summary>
        public void OnDisable()
        {
            this._text.color = this.NormalColor;
        }

        /// <summary>Called by Unity when the mouse pointer enters this UI Text.</summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            // With no Selectable assigned the text always reacts. Otherwise it reacts only while
            // that Selectable is interactable.
            if (this.Selectable == null || this.Selectable.IsInteractable())
            {
                this._text.color = this.HoverColor;

            }
        }

        /// <summary>Called by Unity when the mouse pointer exits this UI Text.</summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (this.Selectable == null || this.Selectable.IsInteractable())
            {
                this._text.color = this.NormalColor;
            }
        }
    }
}
