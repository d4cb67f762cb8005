/*
 * Holds either an error or a value, never both, and Match hands whichever it holds to the matching
 * callback.
 */
using System;

namespace TaldaRio.Parsing {
    /// <summary>
    /// The outcome of parsing a server answer: either an error or a value.
    /// </summary>
    public class ParseResult<TError, TValue> {
        private readonly TError error;
        private readonly TValue value;
        private readonly bool ok;

        /// <summary>
        /// Private, so only Error and Value create results, which keeps ok consistent with the
        /// field that is set.
        /// </summary>
        private ParseResult (TError error, TValue value, bool ok) {
            this.error = error;
            this.value = value;
            this.ok = ok;
        }

        public static ParseResult<TError, TValue> Error (TError error) {
            return new ParseResult<TError, TValue> (error, default (TValue), false);
        }

        public static ParseResult<TError, TValue> Value (TValue value) {
            return new ParseResult<TError, TValue> (default (TError), value, true);
        }

        /// <summary>
        /// Exactly one callback runs, and the one for the held case must not be null.
        /// </summary>
        public void Match (Action<TError> onError, Action<TValue> onValue) {
            if (ok) {
                onValue (value);
            } else {
                onError (error);
            }
        }
    }
}
