using System;

namespace melvania.jsc.Evaluator {
    /// <summary>
    /// An error in the evaluated text; Line holds the source line it stands on.
    /// </summary>
    public class EvalException : Exception {
        public string Line;

        public EvalException(string message, Exception inner) : base(message, inner) {
        }
    }
}
