// Stand-in for Microsoft.Vsa (the script-engine hosting types), which cannot be had: only what
// 005 JSTools/Vsa.cs uses. The code items of the Microsoft.JScript stand-in implement IVsaCodeItem.
using System;

namespace Microsoft.Vsa {
    /// <summary>A script item holding source text.</summary>
    public interface IVsaCodeItem {
        string SourceText { get; set; }
    }

    /// <summary>An error of the script engine itself.</summary>
    public class VsaException : Exception {
        public VsaException(string message) : base(message) { }
    }
}
