// Stand-in for UnityEngine.UI (Unity UI): canvas scaler and layout components (inert holders, but a vertical group stacks its children).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize
        }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public float scaleFactor { get; set; } = 1f;
    }

    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
        public float flexibleWidth { get; set; } = -1;
        public float flexibleHeight { get; set; } = -1;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    // Stacks its active children top to bottom each frame, each as tall as its preferred or its own height, so that
    // their order shows in their positions (a drag finds its drop place by them).
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        private void LateUpdate()
        {
            float y = 0;
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeSelf || child is not RectTransform rect)
                    continue;
                var element = child.GetComponent<LayoutElement>();
                float height = element != null && element.preferredHeight > 0 ? element.preferredHeight : rect.rect.height;
                rect.anchoredPosition = new Vector2(0, y - height / 2);
                y -= height + spacing;
            }
        }
    }

    public class ContentSizeFitter : UIBehaviour
    {
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
