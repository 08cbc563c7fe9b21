/*
 * Lets each configured button show and hide its own target panel, then forces the UI layout to
 * rebuild at once. Awake gathers the RectTransforms of every LayoutGroup and ContentSizeFitter
 * under parentRoot, and Start wires each button to Toggle. Toggle flips the entry's isActive flag,
 * applies it to the target and rebuilds the gathered rects immediately.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MVC.EntityProperty
{
    public class Object3DPanelToggle : MonoBehaviour
    {
        /// <summary>
        /// isActive starts true and is hidden from the Inspector, so the first click always
        /// deactivates the target, whatever its actual starting state.
        /// </summary>
        [System.Serializable]
        public class ButtonTarget
        {
            public Button     button;
            public GameObject target;
            [HideInInspector]
            public bool       isActive = true;  
        }

        [SerializeField] ButtonTarget[] buttonTargets;
        [SerializeField] RectTransform  parentRoot;

        RectTransform[] layoutRects;

        void Awake()
        {
            if (parentRoot)
            {
                // берём все LayoutGroup и ContentSizeFitter из иерархии
                var groups   = parentRoot.GetComponentsInChildren<LayoutGroup>(true);
                var fitters  = parentRoot.GetComponentsInChildren<ContentSizeFitter>(true);

                // Rects are collected once, so layout components added later are not rebuilt; an
                // object carrying both components appears twice.
                layoutRects  = new RectTransform[groups.Length + fitters.Length];

                int idx = 0;
                foreach (var g in groups)
                    layoutRects[idx++] = g.transform as RectTransform;

                foreach (var f in fitters)
                    layoutRects[idx++] = f.transform as RectTransform;
            }
        }

        void Start()
        {
            foreach (var bt in buttonTargets)
            {
                var localBt = bt;
                localBt.button.onClick.AddListener(() => Toggle(localBt));
            }
        }

        void Toggle(ButtonTarget bt)
        {
            bt.isActive = !bt.isActive;
            if (bt.target != null)
                bt.target.SetActive(bt.isActive);

            RefreshLayouts();
        }

        void RefreshLayouts()
        {
            // Without parentRoot, Awake leaves layoutRects null, and toggling changes visibility
            // without a forced rebuild.
            if (layoutRects == null) return;

            foreach (var rect in layoutRects)
                LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
        }
    }
}
