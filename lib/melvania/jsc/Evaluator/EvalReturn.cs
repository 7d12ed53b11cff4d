/*
 * Holds a single shared object instance that is distinct from any other value, so it can serve as
 * a sentinel compared by reference.
 */
using System;

namespace melvania.jsc.Evaluator {
    public static class EvalReturn {
        public static readonly object Void = new object();
    }
}
