using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RedRisingCards.Patches
{
    // Shrinks the name, stat lines and description of this mod's cards so they fit the
    // card instead of running past its border. Sizes are measured with the font's
    // preferred width and clamped to MinScale; where no width can be measured the text is
    // judged by its length. Runs as a postfix of CardInfoDisplayer.DrawCard.
    [HarmonyPatch(typeof(CardInfoDisplayer), nameof(CardInfoDisplayer.DrawCard))]
    internal static class CardTextFitPatch
    {
        /// <summary>
        /// Lower bound for every scale in this patch: text never drops below 55% of its prefab
        /// size, so 20pt text stops at 11pt.
        /// </summary>
        private const float MinScale = 0.55f;
        /// <summary>
        /// Reference lengths for the length fallback: text up to this many visible characters keeps
        /// full size, and longer text scales by refChars/length.
        /// </summary>
        private const int TitleChars = 14;
        private const int LabelChars = 14;
        private const int AmountChars = 6;
        private const int DescriptionChars = 70;

        /// <summary>
        /// Keyed by Unity instance ID so a text's prefab size is read once, before any fit pass
        /// changes its fontSize.
        /// </summary>
        private static readonly Dictionary<int, float> BaseSizes = new Dictionary<int, float>();

        /// <summary>
        /// Each flag makes its message appear once per session, so a failure repeated on every
        /// drawn card does not flood the log.
        /// </summary>
        private static bool warned;
        private static bool logged;

        static void Postfix(CardInfoDisplayer __instance, CardInfoStat[] stats)
        {
            try
            {
                if (__instance == null || !IsOwnCard(__instance.transform))
                    return;
                // Four or more stat rows leave room for only two description lines; fewer rows
                // allow three.
                FitCard(__instance, stats != null ? stats.Length : 0);
            }
            catch (Exception e)
            {
                // A failure only skips resizing; the exception never reaches DrawCard, so the card
                // is still drawn.
                Warn(e);
            }
        }

        private static void Warn(Exception e)
        {
            if (warned) return;
            warned = true;
            Plugin.Log?.LogWarning("Card text fit skipped: " + e);
        }

        // Walks up to eight parents looking for a CustomCard, either on the transform
        // itself or on the sourceCard of a CardInfo, and checks it belongs to this mod.
        private static bool IsOwnCard(Transform t)
        {
            Assembly mine = typeof(CardTextFitPatch).Assembly;
            // Bounded to eight levels so the search stops at roughly the card root instead of
            // walking the whole scene.
            for (int i = 0; t != null && i < 8; i++, t = t.parent)
            {
                UnboundLib.Cards.CustomCard custom = t.GetComponent<UnboundLib.Cards.CustomCard>();
                if (custom != null)
                    return custom.GetType().Assembly == mine;
                CardInfo info = t.GetComponent<CardInfo>();
                if (info != null && info.sourceCard != null)
                {
                    UnboundLib.Cards.CustomCard source = info.sourceCard.GetComponent<UnboundLib.Cards.CustomCard>();
                    if (source != null)
                        return source.GetType().Assembly == mine;
                }
            }
            return false;
        }

        private static void FitCard(CardInfoDisplayer d, int statCount)
        {
            // The builder exists only for the first card drawn; after that log is null and every
            // Append is skipped.
            StringBuilder log = logged ? null : new StringBuilder();
            // Each part has its own try so a failure in the title still lets the description and
            // stats be fitted.
            try
            {
                if (d.nameText != null && !string.IsNullOrEmpty(d.nameText.text))
                {
                    float size = MeasureLine(d.nameText, TitleChars, -1f, log, "title");
                    ApplyLine(d.nameText, size, true);
                }
            }
            catch (Exception e) { Warn(e); }
            try
            {
                TMP_Text desc = d.effectText;
                if (desc != null && desc.gameObject.activeSelf && !string.IsNullOrEmpty(desc.text))
                    FitDescription(desc, statCount >= 4 ? 2 : 3, log);
            }
            catch (Exception e) { Warn(e); }
            try
            {
                if (d.grid != null)
                    FitStats(d, log);
            }
            catch (Exception e) { Warn(e); }
            if (log != null)
            {
                logged = true;
                string layout = "none";
                try
                {
                    if (d.grid != null)
                    {
                        LayoutGroup lg = d.grid.GetComponent<LayoutGroup>();
                        if (lg != null)
                            layout = lg.GetType().Name;
                    }
                }
                catch { }
                Plugin.Log?.LogInfo(string.Format(
                    "Card text fit active (DrawCard postfix). First card: grid layout {0}; {1}",
                    layout, log));
            }
        }

        // Stat rows are grid children holding a label text and an amount text. All labels
        // of a card share one scale, and so do all amounts.
        private static void FitStats(CardInfoDisplayer d, StringBuilder log)
        {
            List<TMP_Text> labels = new List<TMP_Text>();
            List<TMP_Text> amounts = new List<TMP_Text>();
            Transform grid = d.grid.transform;
            for (int i = 0; i < grid.childCount; i++)
            {
                Transform row = grid.GetChild(i);
                if (row == null || !row.gameObject.activeSelf || row.childCount < 2)
                    continue;
                if (d.statObject != null && row.gameObject == d.statObject)
                    continue;
                if (d.chargeObj != null && row.gameObject == d.chargeObj)
                    continue;
                if (d.effectText != null && row == d.effectText.transform)
                    continue;
                TMP_Text label = row.GetChild(0).GetComponent<TMP_Text>();
                TMP_Text amount = row.GetChild(1).GetComponent<TMP_Text>();
                if (label == null || amount == null)
                    continue;
                labels.Add(label);
                amounts.Add(amount);
            }
            if (labels.Count == 0)
                return;
            // Labels get 60% of the row width and amounts 40% when the row's width is set by
            // content.
            FitUniform(labels, LabelChars, 0.6f, log, "stat label");
            FitUniform(amounts, AmountChars, 0.4f, log, "stat amount");
        }

        private static void FitUniform(List<TMP_Text> texts, int refChars, float rowShare,
            StringBuilder log, string what)
        {
            // Starts at 1 and only falls, so the most crowded text sets the shrink for every text
            // in the group.
            float ratio = 1f;
            List<KeyValuePair<TMP_Text, float>> planned = new List<KeyValuePair<TMP_Text, float>>();
            for (int i = 0; i < texts.Count; i++)
            {
                TMP_Text t = texts[i];
                if (t == null || string.IsNullOrEmpty(t.text))
                    continue;
                float baseSize = BaseSize(t);
                if (baseSize <= 0f)
                    continue;
                float slot = -1f;
                // A content-driven rect grows with its text, so its own width says nothing about
                // the room available; the parent row's width is shared out instead.
                if (WidthIsContentDriven(t.rectTransform))
                {
                    RectTransform host = t.rectTransform.parent as RectTransform;
                    if (host != null)
                    {
                        HorizontalOrVerticalLayoutGroup hl = host.GetComponent<HorizontalOrVerticalLayoutGroup>();
                        float pad = hl != null ? hl.padding.horizontal + hl.spacing : 0f;
                        slot = (host.rect.width - pad) * rowShare;
                    }
                }
                // Only the first text of a group writes to the log, to keep the log line short.
                float size = MeasureLine(t, refChars, slot, i == 0 ? log : null, what);
                ratio = Mathf.Min(ratio, size / baseSize);
                planned.Add(new KeyValuePair<TMP_Text, float>(t, baseSize));
            }
            // Applied in a second pass because the shared ratio is known only after every text has
            // been measured.
            foreach (KeyValuePair<TMP_Text, float> p in planned)
                ApplyLine(p.Key, p.Value * ratio, false);
        }

        // Size at which a single line fits its width. widthOverride, when positive, replaces
        // the measured width. Without a usable width or preferred width the size is
        // estimated from the text's length. The text's font size is restored afterwards.
        private static float MeasureLine(TMP_Text t, int refChars, float widthOverride,
            StringBuilder log, string what)
        {
            float baseSize = BaseSize(t);
            string text = t.text;
            // A width at or below 1.5 times the base size counts as unmeasurable, since no real
            // line fits it.
            float width = widthOverride > 0f ? widthOverride : UsableWidth(t.rectTransform, t);
            float size;
            bool measured = false;
            t.enableAutoSizing = false;
            t.fontSize = baseSize;
            if (width > baseSize * 1.5f)
            {
                Vector2 pref = t.GetPreferredValues(text, Mathf.Infinity, Mathf.Infinity);
                if (pref.x > 0.01f)
                {
                    // Aims for 97% of the width as margin. Example: width 200, preferred width 300
                    // gives 200*0.97/300 ≈ 0.65 of base.
                    size = baseSize * Mathf.Clamp(width * 0.97f / pref.x, MinScale, 1f);
                    measured = true;
                    // Step the size down until the text fits the width, at most six steps.
                    for (int i = 0; i < 6 && size > baseSize * MinScale + 0.01f; i++)
                    {
                        t.fontSize = size;
                        if (t.GetPreferredValues(text, Mathf.Infinity, Mathf.Infinity).x <= width)
                            break;
                        // Each step cuts 5%, so six steps reach about 0.74 of the starting
                        // estimate before MinScale takes over.
                        size = Mathf.Max(baseSize * MinScale, size * 0.95f);
                    }
                }
                else
                {
                    size = baseSize * HeuristicScale(text, refChars);
                }
            }
            else
            {
                size = baseSize * HeuristicScale(text, refChars);
            }
            // Measuring changes fontSize on the live text, so it is put back; only ApplyLine sets
            // the final size.
            t.fontSize = baseSize;
            log?.Append(string.Format(" {0} '{1}' w {2:0.#} base {3:0.#} -> {4:0.#}{5};",
                what, Trim(text), width, baseSize, size, measured ? "" : " (by length)"));
            return size;
        }

        // Applies a one-line size. A title that still does not fit and has room to grow
        // wraps; a text with a bound height autosizes down to MinScale.
        private static void ApplyLine(TMP_Text t, float size, bool isTitle)
        {
            float baseSize = BaseSize(t);
            // Keeps the size between MinScale and the prefab size whatever the caller passed in.
            size = Mathf.Clamp(size, baseSize * MinScale, baseSize);
            string text = t.text;
            t.enableAutoSizing = false;
            t.fontSize = size;
            float width = UsableWidth(t.rectTransform, t);
            // Exits before the wrapping and autosize settings below are touched, so they keep
            // their prefab values.
            if (width <= baseSize * 1.5f || WidthIsContentDriven(t.rectTransform))
                return; // width unmeasurable or content-driven; leave the text as is
            // Allows half a unit for rounding in the measured width.
            bool fits = t.GetPreferredValues(text, Mathf.Infinity, Mathf.Infinity).x <= width + 0.5f;
            bool boundHeight = HeightIsBound(t, baseSize);
            if (isTitle && !fits && !boundHeight)
            {
                t.enableWordWrapping = true; // title wraps onto its own line
                return;
            }
            t.enableWordWrapping = false;
            if (boundHeight)
            {
                // Autosizing may only shrink from the fitted size, never grow past it.
                t.fontSizeMax = size;
                // Min keeps fontSizeMin no higher than fontSizeMax.
                t.fontSizeMin = Mathf.Min(size, baseSize * MinScale);
                t.enableAutoSizing = true;
                t.overflowMode = TextOverflowModes.Ellipsis; // override the prefab's TMP Settings
            }
        }

        // Description block: shrinks from the base size until the wrapped text fits
        // maxLines lines, or the rect's height when that is bound. Without a usable width
        // the size is estimated from the text's length.
        private static void FitDescription(TMP_Text t, int maxLines, StringBuilder log)
        {
            float baseSize = BaseSize(t);
            if (baseSize <= 0f)
                return;
            string text = t.text;
            RectTransform rt = t.rectTransform;
            float width = UsableWidth(rt, t);
            t.enableAutoSizing = false;
            t.enableWordWrapping = true;
            t.fontSize = baseSize;
            float size;
            bool rect = false;
            string detail;
            // A description needs at least three base-size widths of room before its height is
            // measured; anything narrower uses the length fallback.
            if (width > baseSize * 3f)
            {
                float lineH = t.GetPreferredValues(text, Mathf.Infinity, Mathf.Infinity).y;
                if (lineH <= 0.01f)
                    lineH = baseSize * 1.2f; // no measurable line; estimate
                // Single-line height times maxLines; when the rect's height is fixed, that height
                // is used instead.
                float allowed = lineH * maxLines;
                if (HeightIsBound(t, baseSize))
                {
                    rect = true;
                    allowed = rt.rect.height - t.margin.y - t.margin.w;
                }
                size = baseSize;
                // Steps of 2.5% of base, so at most 18 steps reach MinScale.
                float step = baseSize * 0.025f;
                while (size > baseSize * MinScale + 0.001f)
                {
                    t.fontSize = size;
                    if (t.GetPreferredValues(text, width, Mathf.Infinity).y <= allowed + 0.5f)
                        break;
                    size = Mathf.Max(baseSize * MinScale, size - step);
                }
                detail = rect ? string.Format("rect {0:0.#}x{1:0.#}", width, allowed)
                              : string.Format("w {0:0.#}, {1} lines", width, maxLines);
            }
            else
            {
                // Unmeasurable width: length fallback.
                int len = VisibleLength(text);
                // Square root softens the shrink: 280 visible characters against 70 gives
                // sqrt(0.25) = 0.5, clamped up to 0.55.
                size = baseSize * Mathf.Clamp(Mathf.Sqrt(DescriptionChars / (float)Mathf.Max(1, len)),
                    MinScale, 1f);
                detail = "by length";
            }
            t.fontSize = size;
            if (rect)
            {
                t.fontSizeMax = size;
                t.fontSizeMin = Mathf.Min(size, baseSize * MinScale);
                t.enableAutoSizing = true;
                t.overflowMode = TextOverflowModes.Ellipsis; // override the prefab's TMP Settings
            }
            log?.Append(string.Format(" description ({0} chars, {1}) base {2:0.#} -> {3:0.#}{4};",
                VisibleLength(text), detail, baseSize, size, rect ? " autosize" : ""));
        }

        // Prefab size of the text: its own max under autosizing, its size otherwise;
        // remembered per text because a fit pass leaves a size in place.
        private static float BaseSize(TMP_Text t)
        {
            int id = t.GetInstanceID();
            float size;
            if (BaseSizes.TryGetValue(id, out size))
                return size;
            // Under autosizing the current fontSize is whatever TMP last chose, so fontSizeMax is
            // taken as the prefab size.
            size = t.enableAutoSizing && t.fontSizeMax > 0f ? t.fontSizeMax : t.fontSize;
            // Clearing drops every stored size; a text already shrunk would then be read again at
            // its current, reduced size.
            if (BaseSizes.Count > 4096)
                BaseSizes.Clear(); // bounded; sizes are read again on demand
            BaseSizes[id] = size;
            return size;
        }

        // Width a line may use: the enclosing GridLayoutGroup cell or the enclosing
        // VerticalLayoutGroup content width minus horizontal padding, otherwise the text's
        // own rect, minus the text's own margins.
        private static float UsableWidth(RectTransform rt, TMP_Text t)
        {
            float width = rt.rect.width;
            RectTransform parent = rt.parent as RectTransform;
            if (parent != null)
            {
                GridLayoutGroup grid = parent.GetComponent<GridLayoutGroup>();
                // A disabled layout group does not place its children, so it is ignored.
                if (grid != null && grid.enabled)
                {
                    width = grid.cellSize.x;
                }
                else
                {
                    VerticalLayoutGroup vlg = parent.GetComponent<VerticalLayoutGroup>();
                    if (vlg != null && vlg.enabled && vlg.childControlWidth)
                        width = parent.rect.width - vlg.padding.horizontal;
                }
            }
            // Margins x and z are the left and right margins.
            return width - t.margin.x - t.margin.z;
        }

        private static bool WidthIsContentDriven(RectTransform rt)
        {
            ContentSizeFitter fitter = rt.GetComponent<ContentSizeFitter>();
            if (fitter != null && fitter.enabled && fitter.horizontalFit != ContentSizeFitter.FitMode.Unconstrained)
                return true;
            Transform parent = rt.parent;
            if (parent == null)
                return false;
            HorizontalLayoutGroup hlg = parent.GetComponent<HorizontalLayoutGroup>();
            // A horizontal group that controls child width sizes the text itself, so the text's
            // own rect width cannot be relied on.
            return hlg != null && hlg.enabled && hlg.childControlWidth;
        }

        // True when the rect's height is not driven by content or layout and holds at
        // least one line at the base size.
        private static bool HeightIsBound(TMP_Text t, float baseSize)
        {
            RectTransform rt = t.rectTransform;
            ContentSizeFitter fitter = rt.GetComponent<ContentSizeFitter>();
            if (fitter != null && fitter.enabled && fitter.verticalFit != ContentSizeFitter.FitMode.Unconstrained)
                return false;
            Transform parent = rt.parent;
            if (parent != null)
            {
                VerticalLayoutGroup vlg = parent.GetComponent<VerticalLayoutGroup>();
                if (vlg != null && vlg.enabled && vlg.childControlHeight)
                    return false;
            }
            float allowed = rt.rect.height - t.margin.y - t.margin.w;
            float size = t.fontSize;
            // The size is swapped to base only for the measurement and then restored, so the
            // text's current size is left unchanged.
            t.fontSize = baseSize;
            float lineH = t.GetPreferredValues(t.text, Mathf.Infinity, Mathf.Infinity).y;
            t.fontSize = size;
            // 5% leeway, so a rect that is almost one line tall still counts as bound.
            return lineH > 0.01f && allowed >= lineH * 0.95f;
        }

        private static float HeuristicScale(string text, int refChars)
        {
            int len = VisibleLength(text);
            // Only text longer than refChars shrinks: 28 visible characters against 14 gives 0.5,
            // clamped to 0.55.
            return len > refChars
                ? Mathf.Clamp(refChars / (float)len, MinScale, 1f)
                : 1f;
        }

        // Characters outside markup tags.
        private static int VisibleLength(string s)
        {
            if (string.IsNullOrEmpty(s))
                return 0;
            int len = 0;
            bool inTag = false;
            foreach (char ch in s)
            {
                // Any '<' starts a tag, so a literal '<' with no closing '>' hides the rest of the
                // string from the count.
                if (ch == '<')
                    inTag = true;
                else if (ch == '>' && inTag)
                    inTag = false;
                else if (!inTag)
                    len++;
            }
            return len;
        }

        private static string Trim(string s)
        {
            return s == null ? "" : s.Length > 24 ? s.Substring(0, 24) + "..." : s;
        }
    }
}
