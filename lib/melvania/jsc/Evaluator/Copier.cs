/*
 * A do-nothing evaluator singleton. Eval returns its input string unchanged, and LoadSrc only
 * reports whether the named file exists.
 */
using System.IO;

namespace melvania.jsc.Evaluator {
    public sealed class Copier : IEvaluator {
        static Copier ms_inst = new Copier();

        Copier() {
        }

        public static Copier It {
            get { return ms_inst; }
        }

        object IEvaluator.Eval(string s) {
            return s;
        }

        object IEvaluator.LoadSrc(string fn) {
            return File.Exists(fn);
        }
    }
}
