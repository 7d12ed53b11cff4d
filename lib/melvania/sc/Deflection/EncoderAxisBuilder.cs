/*
 * Adds the shared encoder parameter field that DSP axis builders fill before they create their
 * encoder objects.
 */
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;
using melvania.sc.Deflection;
using melvania.sc.HWCore;
using melvania.sc.InitModules;

namespace melvania.sc.Deflection
{
	public abstract class EncoderAxisBuilder : DeflectionModuleBuilder
	{

      protected CommonEncoderParameters EncPar;

		protected EncoderAxisBuilder(IModuleDescription moddescr) : base(moddescr) { }
	}
}
