/*
 * Each test builds an evaluator the way the console does and checks it through IEvaluator.Eval.
 * Variables persist between Eval calls. A loaded script's print goes to the writer set as Out.
 * Script errors come back as EvalException carrying the failing source line. Exceptions from the
 * host side pass through as their own type.
 */
using System;
using System.IO;
using melvania.jsc.Evaluator;
using melvania.jsc.JSTools;
using Xunit;

namespace melvania.Tests
{
    public class JSEvaluatorTests
    {
        // Built as the scanner program builds its console evaluator (SscanMain.InitLog).
        static JSEvaluator NewEvaluator(TextWriter output)
        {
            int errc;
            // FromCmd gets no arguments and a discarded error writer, and Out is replaced
            // afterwards so that print output reaches the caller's writer.
            JSEvaluator ev = JSEvaluator.FromCmd(null, out errc, TextWriter.Null);
            ev.Out = output;
            return ev;
        }

        [Fact]
        public void ScriptLinesEvaluateKeepTheirVariablesReachTheHostAndPrint()
        {
            StringWriter output = new StringWriter();
            IEvaluator ev = NewEvaluator(output);
            string fn = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".js");
            // The script reads n from an earlier Eval, so it prints 42 (6 * 7), and __dir__ is the
            // script's folder.
            File.WriteAllText(fn, "var m = n * 7;\nprint('m is ' + m + ' in ' + Path.GetFileName(__dir__));");
            try
            {
                Assert.Equal("3", ev.Eval("1 + 2").ToString());
                ev.Eval("var n = 6");
                Assert.Equal("6", ev.Eval("JSEngine.GetVar('n')").ToString());
                // Backslashes are doubled because the path sits inside a script string literal.
                ev.Eval("LoadJS('" + fn.Replace("\\", "\\\\") + "')");
                Assert.Equal("m is 42 in " + Path.GetFileName(Path.GetDirectoryName(fn)), output.ToString().Trim());
            }
            finally { File.Delete(fn); }
        }

        [Fact]
        public void ScriptErrorsComeBackWithTheirLineAndHostErrorsAsThemselves()
        {
            IEvaluator ev = NewEvaluator(TextWriter.Null);
            // The bad statement is the second of three lines, and Line holds only that line's
            // text.
            EvalException syntax = Assert.Throws<EvalException>(() => ev.Eval("var a = 1;\nvar b = (;\nvar c = 3;"));
            Assert.Equal("var b = (;", syntax.Line);
            EvalException runtime = Assert.Throws<EvalException>(() => ev.Eval("var a = 1;\nnoSuchName.x = a;"));
            Assert.Equal("noSuchName.x = a;", runtime.Line);
            // A missing file surfaces as FileNotFoundException, not wrapped in EvalException.
            Assert.Throws<FileNotFoundException>(() => ev.Eval("JSEngine.LoadSrc('no such file.js')"));
        }
    }
}
