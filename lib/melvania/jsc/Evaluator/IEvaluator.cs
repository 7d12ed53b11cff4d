/*
 * Defines the evaluator contract: evaluate an expression string, or handle a source file by name,
 * each returning an object.
 */
namespace melvania.jsc.Evaluator {
    public interface IEvaluator {
        object Eval(string expr);
        object LoadSrc(string fn);
    }
}
