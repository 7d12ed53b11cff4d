// Stand-in for Microsoft.JScript.Vsa (the hosting side of the JScript engine), which cannot be had:
// only the members that 005 JSTools calls (JSEvaluator, VsaTest, VsaSite). Scripts run in a Jint
// engine; Compile parses the code items and reports syntax errors to the site, Run executes them.
using System;
using System.Collections.Generic;
using System.Reflection;
using Acornima.Ast;
using Jint;
using Jint.Native;
using Jint.Runtime;
using Jint.Runtime.Interop;
using Microsoft.Vsa;

namespace Microsoft.JScript.Vsa {
    public enum JSVsaItemType { Reference, Code }

    public enum JSVsaItemFlag { None }

    public interface IJSVsaItem { }

    public interface IJSVsaReferenceItem : IJSVsaItem {
        string AssemblyName { get; set; }
    }

    public interface IJSVsaError {
        int Severity { get; }
    }

    /// <summary>The host's side of the engine: told of each compiler error; true goes on compiling.</summary>
    public abstract class BaseVsaSite {
        public abstract bool OnCompilerError(IJSVsaError error);
    }

    public class VsaEngine {
        internal readonly Engine jint = new Engine();
        readonly GlobalScope m_main;
        readonly List<string> m_refs = new List<string>();
        Dictionary<string, List<Type>> m_nsTypes; // namespace -> public types of the references; null after a reference is added
        List<Prepared<Script>> m_compiled;

        public VsaEngine() {
            m_main = new GlobalScope(null, this);
            Items = new VsaItems(this);
            jint.SetValue("print", new ClrFunction(jint, "print", (self, args) => {
                ScriptStream.Out.WriteLine(args.Length > 0 ? TypeConverter.ToString(args[0]) : "");
                return JsValue.Undefined;
            }));
        }

        /// <summary>A new engine referencing the given assemblies; fast is not used here.</summary>
        public static GlobalScope CreateEngineAndGetGlobalScope(bool fast, string[] assemblyNames) {
            VsaEngine e = new VsaEngine();
            e.m_refs.AddRange(assemblyNames);
            return e.m_main;
        }

        public GlobalScope GetMainScope() {
            return m_main;
        }

        /// <summary>All scopes of this engine share its global names, so the pushed scope needs no keeping.</summary>
        public void PushScriptObject(GlobalScope scope) {
        }

        public VsaItems Items { get; private set; }
        public BaseVsaSite Site { get; set; }
        public string RootMoniker { get; set; }
        public string RootNamespace { get; set; }
        public bool IsRunning { get; private set; }

        public void InitNew() {
        }

        /// <summary>Options of the compiler; scripts here are interpreted, so none of them changes anything.</summary>
        public void SetOption(string name, object value) {
        }

        /// <summary>Parses every code item; each syntax error goes to the site. False when one was found.</summary>
        public bool Compile() {
            List<Prepared<Script>> ok = new List<Prepared<Script>>();
            foreach (VsaCodeItem ci in Items.Code()) {
                try {
                    ok.Add(Engine.PrepareScript(ci.SourceText ?? ""));
                } catch (ScriptPreparationException x) {
                    Acornima.ParseErrorException pe = (Acornima.ParseErrorException)x.InnerException;
                    JScriptException err = new JScriptException(pe.Description, pe.LineNumber, ci.SourceText, x);
                    if (Site == null || !Site.OnCompilerError(err)) break;
                }
            }
            m_compiled = ok.Count == Items.Code().Count ? ok : null;
            return m_compiled != null;
        }

        public void Run() {
            if (m_compiled == null) throw new VsaException("The engine has no compiled code to run");
            IsRunning = true;
            foreach (Prepared<Script> s in m_compiled) jint.Execute(s);
        }

        public void Reset() {
            IsRunning = false;
        }

        internal void AddReference(string name) {
            m_refs.Add(name);
            m_nsTypes = null;
        }

        internal void Import(string ns) {
            if (m_nsTypes == null) {
                m_nsTypes = new Dictionary<string, List<Type>>();
                HashSet<Assembly> seen = new HashSet<Assembly>();
                foreach (string r in m_refs) {
                    Assembly a;
                    Type[] types;
                    try {
                        a = Assembly.Load(r.EndsWith(".dll") ? r.Substring(0, r.Length - 4) : r);
                        if (!seen.Add(a)) continue;
                        types = a.GetExportedTypes();
                    } catch (Exception) {
                        continue; // not loadable here: it gives no names
                    }
                    foreach (Type t in types) {
                        if (t.IsNested || t.Namespace == null) continue;
                        List<Type> l;
                        if (!m_nsTypes.TryGetValue(t.Namespace, out l)) m_nsTypes[t.Namespace] = l = new List<Type>();
                        l.Add(t);
                    }
                }
            }
            List<Type> ts;
            if (!m_nsTypes.TryGetValue(ns, out ts)) return;
            // Names the script already has (its own and the built-in ones such as Math) stay as they are.
            foreach (Type t in ts)
                if (!jint.Global.HasProperty(t.Name)) jint.SetValue(t.Name, TypeReference.CreateTypeReference(jint, t));
        }

        internal static object ToClr(JsValue v) {
            if (v.IsUndefined()) return null;
            if (v.IsNull()) return DBNull.Value;
            return v.ToObject();
        }
    }

    /// <summary>The engine's items: assembly references and code.</summary>
    public class VsaItems {
        readonly VsaEngine m_engine;
        readonly List<IJSVsaItem> m_items = new List<IJSVsaItem>();
        readonly Dictionary<string, IJSVsaItem> m_byName = new Dictionary<string, IJSVsaItem>();

        internal VsaItems(VsaEngine engine) {
            m_engine = engine;
        }

        public IJSVsaItem CreateItem(string name, JSVsaItemType type, JSVsaItemFlag flag) {
            IJSVsaItem i;
            if (type == JSVsaItemType.Reference) i = new VsaReferenceItem(m_engine, name);
            else i = new VsaCodeItem();
            m_byName.Add(name, i);
            m_items.Add(i);
            return i;
        }

        public void Remove(string name) {
            m_items.Remove(m_byName[name]);
            m_byName.Remove(name);
        }

        internal List<VsaCodeItem> Code() {
            List<VsaCodeItem> l = new List<VsaCodeItem>();
            foreach (IJSVsaItem i in m_items) if (i is VsaCodeItem) l.Add((VsaCodeItem)i);
            return l;
        }
    }

    /// <summary>A reference: the item's name stands for the assembly until AssemblyName is set.</summary>
    class VsaReferenceItem : IJSVsaReferenceItem {
        readonly VsaEngine m_engine;
        string m_name;

        internal VsaReferenceItem(VsaEngine engine, string name) {
            m_engine = engine;
            AssemblyName = name;
        }

        public string AssemblyName {
            get { return m_name; }
            set { m_name = value; m_engine.AddReference(value); }
        }
    }

    class VsaCodeItem : IJSVsaItem, IVsaCodeItem {
        public string SourceText { get; set; }
    }
}
