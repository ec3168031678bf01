/*
 * Holds fixed X/Y pivot pairs for five razor variants: blade, slash, straight, scythe and stab.
 */
namespace RedRisingCards.Util
{
    /// <summary>
    /// These are const values, so the compiler copies them into each place that uses them. Code
    /// that reads them must be recompiled to pick up a change.
    /// </summary>
    internal static class FxSpec
    {
        internal const float RazorBladePivotX = 0.174f;
        internal const float RazorBladePivotY = 0.1558f;
        internal const float RazorSlashPivotX = 0f;
        internal const float RazorSlashPivotY = 0.5f;
        internal const float RazorStraightPivotX = 0.124f;
        internal const float RazorStraightPivotY = 0.5f;
        internal const float RazorScythePivotX = 0.127f;
        internal const float RazorScythePivotY = 0.0774f;
        internal const float RazorStabPivotX = -0.0439f;
        internal const float RazorStabPivotY = 0.5f;
    }
}
