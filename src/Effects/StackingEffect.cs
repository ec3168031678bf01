using UnityEngine;

namespace RedRisingCards.Effects
{
    /// <summary>
    /// Base for this mod's stack-able card effects: holds the stack count and caches the
    /// owning player and character data.
    /// </summary>
    public abstract class StackingEffect : MonoBehaviour
    {
        /// <summary>
        /// Copies held; Extra treats 0 and 1 the same.
        /// </summary>
        public int Stacks = 0;

        protected Player player;
        protected CharacterData data;

        protected virtual void Awake()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
        }

        /// <summary>Extra stacks beyond the first (each effect caps differently), floored at 0.</summary>
        internal int Extra(int maxCopies = 3) => Mathf.Clamp(Stacks - 1, 0, Mathf.Max(0, maxCopies - 1));

        internal static int ExtraOf<T>(Component c, int maxCopies = 3) where T : StackingEffect
        {
            if (c == null) return 0;
            T e = c.GetComponent<T>();
            return e != null ? e.Extra(maxCopies) : 0;
        }

        internal static bool Has<T>(Component c) where T : Component
        {
            return c != null && c.GetComponent<T>() != null;
        }
    }
}
