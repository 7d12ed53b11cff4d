/*
 * Hosts a JScript engine. The constructor builds an engine with the given assembly references and
 * pushes a fresh global scope onto it, and variables are read and written by reflection on that
 * scope. Scripts run through Eval, either directly or via LoadSrc and IncludeJS, which keep
 * __dir__ pointing at the loading file's folder. FromCmd is the full setup path: it loads
 * assemblies named on the command line or found beside the application, gathers every loaded
 * assembly and its direct references, builds the engine from them, imports the namespaces found in
 * them, and publishes helper globals such as JSEngine and LoadJS.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;

using melvania.jsc.Evaluator;
using Microsoft.JScript;
using Microsoft.JScript.Vsa;

namespace melvania.jsc.JSTools {
    public class JSEvaluator : IEvaluator {
        static string[] stdrefs = new string[]{"mscorlib"};

        /// <summary>
        /// This is the scope the evaluator owns. Variables made by AddVar and SetVar live here, and
        /// its engine is the one Eval runs against.
        /// </summary>
        GlobalScope m_gs;

        public JSEvaluator() : this(stdrefs) {}

        public GlobalScope Global { get { return m_gs; } }
        public VsaEngine Engine { get { return m_gs.engine; } }

        public JSEvaluator(string[] r) {
            // The engine's own global scope becomes the parent of a new scope. That new scope is
            // pushed so it is the current script object, and m_gs keeps this inner scope.
            GlobalScope vgs = VsaEngine.CreateEngineAndGetGlobalScope(false,r);
            VsaEngine veng = vgs.engine;
            GlobalScope lgs =
                new GlobalScope(vgs, veng);
            veng.PushScriptObject(lgs);

            m_gs = lgs;
        }

        public void MakeSpecNames() {
        }

        /// <summary>
        /// ScriptStream.Out is static, so setting it redirects script output for every engine in
        /// the process, not just this one.
        /// </summary>
        public TextWriter Out {
            get { return ScriptStream.Out;   }
            set { ScriptStream.Out = value;  }
        }

        public virtual object Eval(string s) {
            try {
                return Microsoft.JScript.Eval.JScriptEvaluate(s, Engine);
            }
            catch (Exception ec) {
                // Only JScript errors are wrapped, and the wrapper carries the failing source text
                // in Line. Any other exception is thrown again as it is.
                if(ec is JScriptException) {
                    EvalException evx = new EvalException(ec.StackTrace,  ec);
                    evx.Line = ((JScriptException)ec).LineText;
                    throw evx;
                }
                throw ec;
            }
        }


		public object LoadSrc(string fn) {
            // A bare name such as "a.js" yields an empty directory, so "." is used instead.
            // __dir__ is set before the script runs so that IncludeJS calls inside it resolve
            // against this file's folder.
            string dir = Path.GetDirectoryName(fn);
            if(dir == null || dir == "") dir = ".";
            SetVar("__dir__", dir);
			string stext = FileText(fn);
            return Eval(stext);
		}

		public object LoadSrcM(params string[] fns) {
			// Files run in order through the same engine, so later files see globals set by
			// earlier ones. An exception stops the remaining files, and true is returned only when
			// every file ran.
			foreach(string fn in fns) LoadSrc(fn);
			return true;
		}

		// temp rel inclusion
        public void IncludeJS(string fn) {
            // Requires __dir__ to hold a string. For example, with __dir__ "scripts" and fn
            // "lib/a.js", the file scripts/lib/a.js is loaded and __dir__ becomes scripts/lib
            // while it runs; the finally block then puts back "scripts", even if the load throws.
            string emg = (string)GetVar("__dir__");
            try {
                LoadSrc(Path.Combine(emg,fn));
            } finally {
                SetVar("__dir__", emg); // restore
            }
        }

        public void Import(params string[] ans) {
            foreach(string an in ans) {
                // Each name is imported as a namespace into the engine, so scripts can use its
                // types without qualifying them.
                Microsoft.JScript.Import.JScriptImport(an, Engine);
            }
        }

		public void AddVar(string nm) {
			// Declares a new field on the inner global scope. GetVar and SetVar reach such names
			// by reflection binding on that scope.
			m_gs.AddField (nm);
		}

		public object GetVar(string nm) {
			return m_gs.InvokeMember(nm, BindingFlags.GetField, null, m_gs, null, null, null, null);
		}

		public object SetVar(string nm, object val) {
			return m_gs.InvokeMember(nm, BindingFlags.SetField, null, m_gs, new object[]{val}, null,  null, null);
		}

        public void AddName(string name) {
            AddVar(name);
        }

        public void AddName(string name, object val) {
            // The field is added first so that SetVar's SetField binding has a member to find.
            AddVar(name);
            SetVar(name,val);
        }

		public object this[string nm] {
				get { return GetVar(nm); }
				set { SetVar(nm, value); } }

        internal static string FileText(string fn) {
			// Reads the whole file as text. The reader is closed in the finally block even if the
			// read throws.
			StreamReader sri = new StreamReader(fn);
            string res = null;
            try {
                res = sri.ReadToEnd(); 
            }  finally {    
                sri.Close();
            }
            return res;
		}

        /// <summary>
        /// Adds the assembly itself under its full name, then each assembly it directly references,
        /// one level deep only. Names containing the excluded substring are skipped, and keys
        /// already present are not loaded again, so Add never meets a duplicate. Load failures are
        /// written to errs and otherwise ignored.
        /// </summary>
        static protected void CollectRefs(Assembly ao,  Hashtable aht, TextWriter errs) {
            string a_key = ao.FullName;
            aht[a_key] = ao; // root
            AssemblyName[] aas = ao.GetReferencedAssemblies();
            if(aas == null || aas.Length == 0) return;
            string key;
            Assembly a;
            foreach(AssemblyName an in aas) {
                key = an.FullName;
                if(key.Contains("DirectX"))  continue; /// max-dx9 ban 
                if(!aht.ContainsKey(key)) {
                    try {
                        a = Assembly.Load(an);
                        aht.Add(key, a);
                    } catch (Exception) {
                        errs.WriteLine("referenced assembly load failed: "+an.Name+an.CodeBase);
                    }
                }
            }
        }

        /// <summary>
        /// Maps each namespace of the assembly's types to the last such type seen; callers use only
        /// the keys. IsSubclassOf(object) leaves out interfaces and Object itself. Returns false
        /// for excluded names, for assemblies with no types, or when GetTypes throws, and in those
        /// cases nothing is added.
        /// </summary>
        static protected bool CollectNamespaces(Assembly a, Hashtable htn) {
            string ns;
            Type[] tps;
            string fq = a.FullName;
            if(fq.Contains("DirectX") || fq.StartsWith("melvania.dx.Dx") || fq.StartsWith("melvania.rs.Dx")) return false;
            try {
                tps = a.GetTypes();
                if(tps == null || tps.Length == 0) return false;
                foreach(Type t in tps) {
                    if(! t.IsSubclassOf(typeof(object))) continue;
                    ns = t.Namespace;
                    if(ns != null) htn[ns] = t;
                }
            } catch (Exception) {
                return false;
            }
            return true;
        }

        public bool LoadAssembly(string aname) {
            // Loads the assembly by partial name, registers it as an engine reference item under
            // its short name, then imports every namespace it defines. A null result or any
            // exception gives false.
            if(aname.Contains("DirectX")) return false;
            try {
                Assembly a = Assembly.LoadWithPartialName(aname);
                if(a == null) return false;
                IJSVsaReferenceItem i = (IJSVsaReferenceItem) Engine.Items.CreateItem(a.GetName().Name, JSVsaItemType.Reference, JSVsaItemFlag.None);
                i.AssemblyName = a.FullName;
                Hashtable htn = new Hashtable();
                CollectNamespaces(a, htn);
                ArrayList als = new ArrayList(htn.Keys);
                string[] ans = (string[])als.ToArray(typeof(string));
                Import(ans);
                return true;
            } catch(Exception) {
                return false;
            }
        }

        /// <summary>
        /// errc counts only the assemblies whose load threw; a partial name that resolves to
        /// nothing is not counted, because the result is ignored. A null errs is replaced by a
        /// writer that discards output.
        /// </summary>
        static public JSEvaluator FromCmd(string[] args, out int errc, TextWriter errs) {
            string dlldir = AppDomain.CurrentDomain.BaseDirectory;
            if(errs == null) errs = TextWriter.Null;
            errc = 0;
            ArrayList lsx = new ArrayList();
            bool solonly = false;
            if (args != null) {
                foreach (string arg in args) {
                    // Arguments starting with '-' are options. Only "-d-", in any letter case, is
                    // recognised, and it skips the scan of the application directory; every other
                    // argument names an assembly.
                    if ('-'==arg[0]) { // if option
                        if ("-d-" == arg.ToLower()) solonly = true;
                    } else { 
                        lsx.Add(arg);
                    }
                }
            }
            if (!solonly) {
                // then try to load *.dll from the application directory
                string[] fns = Directory.GetFiles(dlldir, "*.dll");
                foreach(string fn in fns) { 
                    lsx.Add(Path.GetFileNameWithoutExtension(fn));
                }
            }
            foreach(string an in lsx) {
                if(an.Contains("DirectX")) continue;
                try {
                    Assembly.LoadWithPartialName(an);
                } catch (Exception x) {
                    ++errc;
                    errs.WriteLine("error: assembly '{0}' load failed\n\t{1}", an,x.Message);
                }
            }

            lsx.Clear(); // -> nested refs

            Hashtable htAssembListNested = new Hashtable();
            Assembly[] la_all = AppDomain.CurrentDomain.GetAssemblies();

            // Every assembly now in the application domain, plus each one's direct references,
            // goes into one table keyed by full name, so duplicates collapse into one entry.
            foreach(Assembly a in la_all) CollectRefs(a,  htAssembListNested, errs);
            Hashtable htnm = new Hashtable();
            foreach(DictionaryEntry de in htAssembListNested) CollectNamespaces((Assembly)de.Value, htnm);
            
            lsx.Clear();
            lsx.AddRange(htAssembListNested.Keys);
            string[] anms = (string[])lsx.ToArray(typeof(string));

            // The engine is created with the assemblies' full names as its references.
            JSEvaluator jse = new JSEvaluator(anms);

            int j=0;
            // Hashtable enumerates Values in the same order as Keys, so each slot is overwritten
            // with the short name of the same assembly. As a result, globalDLLs holds short names.
            foreach(Assembly a in htAssembListNested.Values) {
                anms[j++] = a.GetName().Name;
            }
        
            htAssembListNested = null;
            lsx.Clear();
            lsx.AddRange(htnm.Keys);
            string[] anms2 = (string[])lsx.ToArray(typeof(string));

            htnm = null;
            lsx = null;
            
            jse.Import(anms2);

            // These globals let scripts reach the scope, this evaluator, and the assembly and
            // namespace lists; __dir__ starts as "." for relative includes.
            jse.AddName("global", jse.Global);
            jse.AddName("JSEngine", jse);
            jse.AddName("globalDLLs", anms);
            jse.AddName("globalNSs", anms2);
            jse.AddName("__dir__", ".");

            // LoadJS is declared first, then assigned from script so that it holds this
            // evaluator's LoadSrc method as a callable value.
            jse.AddName("LoadJS");
            jse.Eval ("LoadJS=JSEngine.LoadSrc");
            
            return jse;
        }
	}
}
