// Stand-in for UnityEngine.EventSystems (Unity UI): event system, pointer event data and handler interfaces.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IDropHandler : IEventSystemHandler
    {
        void OnDrop(PointerEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        internal bool IsActive()
        {
            return enabled && gameObject.activeInHierarchy;
        }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped, so this data keeps nothing of it, unlike Unity,
        /// where the data holds its event system and current selection.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public InputButton button { get; set; }
        public int clickCount { get; set; }
        public GameObject pointerDrag { get; set; }
        public Camera pressEventCamera { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }

        private void OnEnable()
        {
            if (current == null)
                current = this;
        }

        private void OnDisable()
        {
            if (current == this)
                current = null;
        }

        private void Update()
        {
            if (current == this)
            {
                UIHost.Hover(Host.PointerTarget);
                if (Host.PointerTarget == null)
                    PhysicsRaycaster.Dispatch();
            }
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var target = Host.PointerTarget ?? PhysicsRaycaster.Hit();
            if (target == null || !target.activeInHierarchy)
                return;
            // Unity lists each object that a raycaster hit, sorted by depth; here the list is the
            // single target followed by each of its parents, up to the root.
            for (var t = target.transform; t != null; t = t.parent)
                raycastResults.Add(new RaycastResult { gameObject = t.gameObject });
        }

        public bool IsPointerOverGameObject()
        {
            var target = Host.PointerTarget ?? PhysicsRaycaster.Hit();
            return target != null && target.activeInHierarchy;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            // Unity refuses and logs a call made while a selection change is already running; this
            // stub has no such guard, so a select or deselect handler can change the selection
            // again.
            if (currentSelectedGameObject == selected)
                return;
            var data = new BaseEventData(this);
            var old = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            if (old != null)
                EventDispatch.Execute<IDeselectHandler>(old, h => h.OnDeselect(data));
            if (selected != null)
                EventDispatch.Execute<ISelectHandler>(selected, h => h.OnSelect(data));
        }
    }

    // On a camera: the objects on its event layers under the mouse take the pointer when no UI is there, as Unity's
    // physics raycaster gives them; a press and release on the same object is a click (two within 0.3 s, a double click).
    public class PhysicsRaycaster : UIBehaviour
    {
        /// <summary>
        /// Every layer by default, and the camera's culling mask is never applied, unlike Unity,
        /// where the event mask is combined with the camera's culling mask.
        /// </summary>
        public LayerMask eventMask { get; set; } = new LayerMask { value = ~0 };

        private static GameObject pressed;
        private static GameObject lastClicked;
        private static float lastClickTime;
        private static int clickCount;

        internal static GameObject Hit()
        {
            // Only the first physics raycaster found is used, while Unity asks every raycaster and
            // sorts their hits.
            var raycaster = FindObjectOfType<PhysicsRaycaster>();
            var camera = raycaster != null ? raycaster.GetComponent<Camera>() : null;
            if (camera == null || !raycaster.enabled)
                return null;
            // The ray runs without a length limit, while Unity's physics raycaster stops it at the
            // camera's far clip plane.
            return Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, float.PositiveInfinity, raycaster.eventMask)
                ? hit.collider.gameObject
                : null;
        }

        internal static void Dispatch()
        {
            // Only the left and right buttons are polled here; Unity's input module also sends
            // middle-button events.
            for (int button = 0; button < 2; button++)
            {
                var data = new PointerEventData(EventSystem.current)
                {
                    position = Input.mousePosition,
                    button = button == 0 ? PointerEventData.InputButton.Left : PointerEventData.InputButton.Right
                };
                if (Input.GetMouseButtonDown(button))
                {
                    pressed = Hit();
                    EventDispatch.ExecuteHierarchy<IPointerDownHandler>(pressed, h => h.OnPointerDown(data));
                }
                if (Input.GetMouseButtonUp(button) && pressed != null)
                {
                    var target = Hit();
                    EventDispatch.ExecuteHierarchy<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
                    if (target == pressed)
                    {
                        clickCount = target == lastClicked && Time.time - lastClickTime < 0.3f ? clickCount + 1 : 1;
                        lastClicked = target;
                        lastClickTime = Time.time;
                        data.clickCount = clickCount;
                        EventDispatch.ExecuteHierarchy<IPointerClickHandler>(target, h => h.OnPointerClick(data));
                    }
                    pressed = null;
                }
            }
        }
    }

    internal static class EventDispatch
    {
        public static bool Execute<T>(GameObject target, Action<T> call) where T : class, IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy)
                return false;
            var found = false;
            foreach (var component in target.GetComponents<Component>())
            {
                if (component is not T handler)
                    continue;
                if (component is Behaviour behaviour && !behaviour.enabled)
                    continue;
                found = true;
                call(handler);
            }
            return found;
        }

        public static GameObject GetHandler<T>(GameObject start) where T : class, IEventSystemHandler
        {
            for (var t = start != null ? start.transform : null; t != null; t = t.parent)
            {
                foreach (var component in t.GetComponents<Component>())
                {
                    if (component is T && (component is not Behaviour behaviour || behaviour.enabled))
                        return t.gameObject;
                }
            }
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject start, Action<T> call) where T : class, IEventSystemHandler
        {
            var handlerObject = GetHandler<T>(start);
            Execute(handlerObject, call);
            return handlerObject;
        }
    }

    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4
    }

    /// <summary>
    /// Only down, up and exit are handled, so entries for PointerEnter or PointerClick never fire
    /// here, while Unity's EventTrigger handles every trigger type.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers { get; set; } = new List<Entry>();

        private void Fire(EventTriggerType id, BaseEventData eventData)
        {
            foreach (var entry in triggers.ToArray())
            {
                if (entry.eventID == id)
                    entry.callback.Invoke(eventData);
            }
        }

        public void OnPointerDown(PointerEventData eventData) => Fire(EventTriggerType.PointerDown, eventData);

        public void OnPointerUp(PointerEventData eventData) => Fire(EventTriggerType.PointerUp, eventData);

        public void OnPointerExit(PointerEventData eventData) => Fire(EventTriggerType.PointerExit, eventData);
    }
}
