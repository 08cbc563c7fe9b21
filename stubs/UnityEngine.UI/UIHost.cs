// Stand-in for the Unity UI input module (host side): delivers the player's clicks, drags, typed text and set values to the UI.
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public static class UIHost
    {
        private static readonly List<GameObject> hovered = new List<GameObject>();

        // Pointer moves onto target (null: off the UI): exit to the objects left, enter to the objects now under it.
        public static void Hover(GameObject target)
        {
            var chain = new List<GameObject>();
            for (var t = target != null && target.activeInHierarchy ? target.transform : null; t != null; t = t.parent)
                chain.Add(t.gameObject);
            var data = NewData(PointerEventData.InputButton.Left, 0);
            foreach (var old in hovered.ToArray())
            {
                if (old != null && !chain.Contains(old))
                    EventDispatch.Execute<IPointerExitHandler>(old, h => h.OnPointerExit(data));
            }
            for (var i = chain.Count - 1; i >= 0; i--)
            {
                if (!hovered.Contains(chain[i]))
                    EventDispatch.Execute<IPointerEnterHandler>(chain[i], h => h.OnPointerEnter(data));
            }
            hovered.Clear();
            hovered.AddRange(chain);
        }

        public static void Click(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left, int clickCount = 1)
        {
            var data = NewData(button, clickCount);
            var press = Press(target, data);
            var clickHandler = EventDispatch.GetHandler<IPointerClickHandler>(target);
            EventDispatch.Execute<IPointerUpHandler>(press, h => h.OnPointerUp(data));
            if (clickHandler != null && clickHandler == press)
                EventDispatch.Execute<IPointerClickHandler>(press, h => h.OnPointerClick(data));
        }

        // Press on source, drag to target (the pointer moves from the mouse position, or from/to when given), release.
        public static void Drag(GameObject source, GameObject target, Vector2? from = null, Vector2? to = null)
        {
            var data = NewData(PointerEventData.InputButton.Left, 0);
            if (from.HasValue)
                data.position = from.Value;
            var press = Press(source, data);
            var drag = EventDispatch.GetHandler<IDragHandler>(source);
            data.pointerDrag = drag;
            EventDispatch.Execute<IBeginDragHandler>(drag, h => h.OnBeginDrag(data));
            EventDispatch.Execute<IDragHandler>(drag, h => h.OnDrag(data));
            Host.PointerTarget = target;
            Hover(target);
            if (to.HasValue)
                data.position = to.Value;
            EventDispatch.Execute<IDragHandler>(drag, h => h.OnDrag(data));
            EventDispatch.Execute<IPointerUpHandler>(press, h => h.OnPointerUp(data));
            if (drag != null)
                EventDispatch.ExecuteHierarchy<IDropHandler>(target, h => h.OnDrop(data));
            EventDispatch.Execute<IEndDragHandler>(drag, h => h.OnEndDrag(data));
        }

        // Selects the input field at target, sets its text, and ends the edit; false when no usable field is there.
        public static bool Type(GameObject target, string text)
        {
            var field = target.GetComponentInChildren<TMP_InputField>() ?? target.GetComponentInParent<TMP_InputField>();
            if (field == null || !field.IsActive() || !field.IsInteractable())
                return false;
            field.Select();
            field.ActivateInputField();
            field.text = text;
            field.MoveTextEnd(false);
            field.EndEdit();
            return true;
        }

        // Sets a slider's value, a toggle's isOn or a dropdown's index, with its events; false when none is there.
        public static bool Set(GameObject target, string value)
        {
            var slider = target.GetComponent<Slider>();
            if (slider != null)
            {
                slider.value = float.Parse(value, CultureInfo.InvariantCulture);
                return true;
            }
            var toggle = target.GetComponent<Toggle>();
            if (toggle != null)
            {
                toggle.isOn = value == "1" || value.ToLowerInvariant() == "true" || value.ToLowerInvariant() == "on";
                return true;
            }
            var dropdown = target.GetComponent<TMP_Dropdown>();
            if (dropdown != null)
            {
                dropdown.value = int.Parse(value, CultureInfo.InvariantCulture);
                return true;
            }
            return false;
        }

        private static PointerEventData NewData(PointerEventData.InputButton button, int clickCount)
        {
            return new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition,
                button = button,
                clickCount = clickCount
            };
        }

        // Pointer down on target: the first pointer-down handler above it gets the press (a Selectable selects
        // itself there); a left press elsewhere clears the selection first. Returns the object that holds the press.
        private static GameObject Press(GameObject target, PointerEventData data)
        {
            Host.PointerTarget = target;
            Hover(target);
            var press = EventDispatch.GetHandler<IPointerDownHandler>(target);
            var system = EventSystem.current;
            if (data.button == PointerEventData.InputButton.Left && system != null && system.currentSelectedGameObject != press)
                system.SetSelectedGameObject(null);
            EventDispatch.Execute<IPointerDownHandler>(press, h => h.OnPointerDown(data));
            if (press == null)
                press = EventDispatch.GetHandler<IPointerClickHandler>(target);
            return press;
        }
    }
}
