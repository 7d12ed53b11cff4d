/*
 * Copies corrected attribute values from one object onto a matching object by reflection, steered
 * by a spec table that maps each recognised type to default values of selected properties.
 * ApplyAttr walks the corrected object's public properties: a Name paired with NameSpecified is
 * copied only when the flag is true, a property whose type is in the spec is recursed into, a
 * listed property is copied when it differs from its default, and anything else goes into the
 * returned report. ListProperties takes the same walk and prints the unpaired, unlisted
 * properties.
 */
namespace melvania.lib.RelPRV
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Linq;
	using System.Text;
	using melvania.lib.RelPRVClasses;

	public static class ZendenixApplyCor
	{
		//
		// Move all corrected attributes received from AGP to ZENDENIX structures.
		//
		// Some attributes cause program to crash. Ignore them.
		// Some attributes were purposefully set by ZENDENIX earlier. Keep them.
		// 
		public static Dictionary<Type, Dictionary<string, object>> DspMotorAttrSpec
			= new Dictionary<Type, Dictionary<string, object>>() {
				{ typeof(DspMotorMirrorParametersType),
					new Dictionary<string, object>() {
						{ "HallMap", 0 },
						{ "SecondaryEncoderEnabled", false },
						{ "XilDivider", 0 },
						{ "PhaseOffset", -1 },
						{ "HallSensorPresent", false },
		
						{ "MODULE_DESCR", null },
					}
				},
				{ typeof(DspMotorAxisSetupType), new Dictionary<string, object>() {} },
				{ typeof(DspMotorAzimuthParametersType),
					new Dictionary<string, object>() {
						{ "VelocityFactor", 1.0 },
						{ "HallMap", 0 },
						{ "SecondaryEncoderEnabled", false },
						{ "XilDivider", 0 },
						{ "PhaseOffset", -1 },
						{ "HallSensorPresent", false },
						{ "MODULE_DESCR", null },
					}
				}
			};

		/// <summary>
		/// Returns null, not an empty table, for unlisted types, so a type mapped to an empty
		/// table, like the axis setup type, still counts as recursable.
		/// </summary>
		static Dictionary<string, object> GetDefaults(Type ty,
			Dictionary<Type, Dictionary<string, object>> spec)
		{
			Dictionary<string, object> defa;
			if (spec.TryGetValue(ty, out defa)) {
				return defa;
			}
			return null;
		}
		// Wander troughouly object and show what could potentially be modified
		public static void ListProperties(object elem,
			Dictionary<Type, Dictionary<string, object>> spec)
		{
			if (elem == null) {
				return;
			}
			Type ty = elem.GetType();
			Dictionary<string, object> defa = GetDefaults(ty, spec);

			Console.WriteLine("[{0}]", ty.Name);
			PropertyInfo[] items = ty.GetProperties();
			Dictionary<string, PropertyInfo> dict =items.ToDictionary(x=>x.Name);
			foreach (PropertyInfo pi in items) {
				string s = pi.Name;
				// Skips the flag half of each Name/NameSpecified pair; a property named exactly
				// "Specified" is kept.
				if (s.EndsWith("Specified") && s != "Specified") {
					continue;
				}
				if (dict.ContainsKey(s + "Specified")) {
					continue;
				}
				if (GetDefaults(pi.PropertyType, spec) != null) {
					Console.WriteLine("Recurse: {0}", s);
					ListProperties(pi.GetValue(elem, null), spec);
				} else {
					object defobj;
					if (defa != null && defa.TryGetValue(s, out defobj)) {
						// don't dump
					} else {
						object obj = pi.GetValue(elem, null);
						Console.WriteLine("{0}: [{1}] {2}", pi.Name,
							pi.PropertyType,
							(obj == null) ? "null" : string.Format("<{0}>", obj));
					}
				}
			}
		}
		
		// apply difference as required
		public static string ApplyAttr(object rprelem, object corelem,
			Dictionary<Type, Dictionary<string, object>> spec)
		{
			StringBuilder ignored = new StringBuilder();

			// Null input returns null rather than an empty report; recursive calls drop the
			// returned text, so only the top-level object's properties are reported.
			if (corelem == null) {
				return null;
			}
			Type ty = corelem.GetType();
			Dictionary<string, object> defa = GetDefaults(ty, spec);

			PropertyInfo[] items = ty.GetProperties();
			Dictionary<string, PropertyInfo> dict =items.ToDictionary(x=>x.Name);
			foreach (PropertyInfo pi in items) {
				string s = pi.Name;
				if (s.EndsWith("Specified") && s != "Specified") {
					continue;
				}
				// The same PropertyInfo writes to rprelem, so the target must be of the corrected
				// object's type, and a null nested target throws once a value is written to it.
				object obj = pi.GetValue(corelem, null);
				PropertyInfo spi;
				if (dict.TryGetValue(s + "Specified", out spi)) {
					// boolean should follow...
					if ((bool)spi.GetValue(corelem, null)) {
						pi.SetValue(rprelem, obj, null);
						spi.SetValue(rprelem, true, null);
					}
				} else if (GetDefaults(pi.PropertyType, spec) != null) {
					// it's complex type, recurse
					ApplyAttr(pi.GetValue(rprelem, null), obj, spec);
				} else {
					object defobj;
					if (defa != null && defa.TryGetValue(s, out defobj)) {
						// object.Equals on boxed values also requires equal types, e.g. boxed int
						// 0 differs from boxed double 0.0; a corrected value equal to its default
						// leaves the target as it is.
						if (!object.Equals(obj, defobj)) {
							pi.SetValue(rprelem, obj, null);
						}
					} else {
						ignored.AppendFormat("Don't know how to handle {0}.{1} [{2}] = {3}",
							ty.Name, s,
							pi.PropertyType,
							(obj == null) ? "null" : string.Format("<{0}>", obj));
						ignored.AppendLine();
					}
				}
			}
			return ignored.ToString();
		}
	}
}
