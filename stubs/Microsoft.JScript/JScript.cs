// Stand-in for Microsoft.JScript (the JScript engine), which cannot be had: only the members that
// 005 JSTools calls. Parsing and evaluation are handed on to the Jint package; a script's null
// comes back as DBNull and undefined as null, as the console (006 ucConsole) reads them.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Jint.Native;
using Jint.Runtime;
using Microsoft.JScript.Vsa;

namespace Microsoft.JScript {
    /// <summary>
    /// A scope of script names. All scopes of one engine share the global names of its Jint engine.
    /// </summary>
    public class GlobalScope {
        public VsaEngine engine;

        public GlobalScope(GlobalScope parent, VsaEngine engine) {
            this.engine = engine;
        }

        public void AddField(string name) {
            if (!engine.jint.Global.HasProperty(name)) engine.jint.SetValue(name, JsValue.Undefined);
        }

        /// <summary>Gets (BindingFlags.GetField) or sets (BindingFlags.SetField, args[0]) a name.</summary>
        public object InvokeMember(string name, BindingFlags invokeAttr, Binder binder, object target, object[] args,
                                   ParameterModifier[] modifiers, CultureInfo culture, string[] namedParameters) {
            if ((invokeAttr & BindingFlags.SetField) != 0) {
                engine.jint.SetValue(name, args[0]);
                return args[0];
            }
            return VsaEngine.ToClr(engine.jint.GetValue(name));
        }
    }

    public static class Eval {
        /// <summary>Runs the source in the engine and returns the value of its last statement.</summary>
        public static object JScriptEvaluate(string source, VsaEngine engine) {
            try {
                return VsaEngine.ToClr(engine.jint.Evaluate(source));
            } catch (JavaScriptException x) {
                throw new JScriptException(x.Message, x.Location.Start.Line, source, x);
            }
        }
    }

    public static class Import {
        /// <summary>Makes the public types of a namespace of the engine's references visible by their short names.</summary>
        public static void JScriptImport(string name, VsaEngine engine) {
            engine.Import(name);
        }
    }

    /// <summary>Where the script's print writes.</summary>
    public static class ScriptStream {
        public static TextWriter Out { get; set; } = Console.Out;
    }

    /// <summary>A script error (syntax or run time), with the source line it stands on.</summary>
    public class JScriptException : Exception, IJSVsaError {
        internal JScriptException(string message, int line, string source, Exception inner) : base(message, inner) {
            string[] lines = source.Split('\n');
            LineText = line >= 1 && line <= lines.Length ? lines[line - 1].TrimEnd('\r') : "";
        }

        public string LineText { get; private set; }

        public int Severity { get { return 0; } }
    }
}
