/*
 * Runs script text on a VSA JScript engine that is built once. VsaSite gathers the compile errors
 * the engine reports, and VsaTest sets up the engine with that site, its options and a reference;
 * RunNew then compiles and runs each new text. Each run replaces a single code item named src,
 * clears the error list, compiles, and runs unless errors were found, RunAlways is off and the
 * user declines. Script output and caught exceptions go to ScriptStream.Out, which the constructor
 * points at a message-box writer.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Microsoft.JScript;
using Microsoft.Vsa;
using Microsoft.JScript.Vsa;
namespace melvania.jsc.JSTools {
    public class VsaSite : BaseVsaSite {
      ArrayList compilerErrors;
      public VsaSite() {
         compilerErrors = new ArrayList();
      }
      public override bool OnCompilerError( IJSVsaError err ) {
         // Only severity 0 reports are counted, and other severities are dropped. Returning true
         // for each report lets the engine keep compiling.
         if ( err.Severity == 0 ) {
            compilerErrors.Add( err );
         }
         return true;
      }

      public int ErrsCount {get{ return compilerErrors.Count;}}
      public void ErrsClear() { compilerErrors.Clear();}
   }

    public class VsaTest {
        public VsaSite site;
        public bool RunAlways;
        public  bool hasSrc;

        public VsaEngine engine;
        public GlobalScope gs;

        public VsaTest() {
            site = new VsaSite();
            RunAlways = true;
            hasSrc = false;
            engine = new VsaEngine();
            gs = engine.GetMainScope();

            engine.RootMoniker = "vsatest://run/";
            engine.Site = site;
      
            // InitNew needs RootMoniker and Site to be set first; the options and the reference
            // item are added after it.
            engine.InitNew();
            engine.RootNamespace = "VsaTestRoot";       
            engine.SetOption("print", true);
            engine.SetOption("fast", false);
            engine.SetOption("AlwaysGenerateIL", true);       
            // This replaces the process-wide script output writer.
            ScriptStream.Out = new MyPrinter();
            engine.Items.CreateItem("mscorlib.dll", JSVsaItemType.Reference , JSVsaItemFlag.None);
        }    

        public void RunNew (string code) {
            try {
                RunImpl(code);
            } catch (VsaException ecc) {
                ScriptStream.Out.WriteLine("Runtime Error:\n"+ecc.Message);     
            } catch (Exception ecx) {
                ScriptStream.Out.WriteLine("General Exception:\n"+ecx.Message);	
            }
        }

        void RunImpl(string code) {
            // A running engine is reset so that it can be compiled again with the new text.
            if (engine.IsRunning) {
                engine.Reset();
            }
            // The previous src item is removed first, so only one code item carries that name.
            if(hasSrc) engine.Items.Remove("src");
            IJSVsaItem item;
            item = engine.Items.CreateItem("src",JSVsaItemType.Code, JSVsaItemFlag.None);
            hasSrc = true;
            IVsaCodeItem codeitem = item as IVsaCodeItem;
            codeitem.SourceText = code;
            // Cleared right before compiling so that ErrsCount reflects only this compilation.
            site.ErrsClear();
            engine.Compile();
            // With RunAlways true, which is the default, the engine runs even after errors. Only
            // when RunAlways is false and errors exist is the user asked, because || stops at the
            // first true test.
            if (site.ErrsCount == 0 || RunAlways || MessageBox.Show("Run anyway?" ,"",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes) {
                    engine.Run();
            }
        }
    }
}
