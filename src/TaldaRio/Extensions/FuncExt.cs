using System;

namespace TaldaRio.Extensions
{
    /// <summary>
    /// Helpers on nullable values and delegates.
    /// </summary>
    public static class FuncExt
    {
        /// <summary>
        /// Applies f to the value if there is one.
        /// </summary>
        public static TResult? Then<T, TResult>(this T? value, Func<T, TResult?> f) where T : struct where TResult : struct
        {
            return value.HasValue ? f(value.Value) : null;
        }

        /// <summary>
        /// The action, or one that does nothing if it is null.
        /// </summary>
        public static Action<T> Defaulting<T>(this Action<T> action)
        {
            return action ?? (_ => { });
        }

        /// <summary>
        /// An action that runs first, then the action.
        /// </summary>
        public static Action<T> Precompose<T>(this Action<T> action, Action<T> first)
        {
            return value =>
            {
                first(value);
                action(value);
            };
        }

        public static void SafeInvoke<T1, T2>(this Action<T1, T2> action, T1 first, T2 second)
        {
            if (action != null)
                action(first, second);
        }
    }
}
