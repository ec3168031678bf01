// Stand-in for the Unity engine's UI: RectTransform with a size, Canvas, and the layout groups
// and ContentSizeFitter that hold the settings set on them (no layout pass runs).
namespace UnityEngine {
    public class RectTransform : Transform {
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// This rect uses only sizeDelta and pivot; in Unity the anchors count too, and sizeDelta
        /// equals the size only when they meet.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    public class Canvas : Behaviour {
        public int sortingOrder;
        public string sortingLayerName = "Default";
    }

    public class CanvasGroup : Behaviour { public float alpha = 1f; }

    public class RectOffset {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }
}

namespace UnityEngine.UI {
    public abstract class LayoutGroup : Behaviour {
        public RectOffset padding = new RectOffset();
    }
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup {
        public float spacing;
        public bool childControlWidth, childControlHeight;
    }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class GridLayoutGroup : LayoutGroup {
        public Vector2 cellSize = new Vector2(100f, 100f);
        public Vector2 spacing;
    }
    public class ContentSizeFitter : Behaviour {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit, verticalFit;
    }
    public class Graphic : Behaviour { public Color color = Color.white; }
    public class Image : Graphic { public Sprite sprite; }
    public class Text : Graphic { public string text = ""; }
}
