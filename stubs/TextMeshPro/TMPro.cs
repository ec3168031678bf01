// Stand-in for TextMeshPro: a text component that holds its settings and measures its text for
// real. The measure is a plain fixed-advance font: each character is 0.5 em wide, a line is 1.2 em
// high, and text wraps at word breaks when the width given is exceeded.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TMPro {
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate }

    public class TMP_Text : Behaviour {
        public const float CharWidthEm = 0.5f, LineHeightEm = 1.2f;
        public string text = "";
        public float fontSize = 36f, fontSizeMin = 18f, fontSizeMax = 72f;
        public bool enableAutoSizing, enableWordWrapping = true;
        public TextOverflowModes overflowMode;
        public Vector4 margin;
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>The size the text takes at the current font size when wrapped at width.</summary>
        public Vector2 GetPreferredValues(string value, float width, float height) {
            List<float> lines = Layout(value ?? "", fontSize, width);
            float w = 0f;
            foreach (float l in lines) w = Math.Max(w, l);
            return new Vector2(w, lines.Count * fontSize * LineHeightEm);
        }

        internal static List<float> Layout(string value, float size, float width) {
            float adv = size * CharWidthEm;
            var lines = new List<float>();
            foreach (string para in value.Split('\n')) {
                float line = 0f;
                foreach (string word in para.Split(' ')) {
                    float ww = word.Length * adv;
                    if (line > 0f && line + adv + ww > width && width > 0f) { lines.Add(line); line = ww; }
                    else line += (line > 0f ? adv : 0f) + ww;
                }
                lines.Add(line);
            }
            return lines;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }
}
