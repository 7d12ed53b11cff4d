/*
 * Verifies an XML device configuration and reports each problem through m_verrors.RaiseVfyEvent
 * with a severity code, so the whole document is walked rather than stopping at the first fault.
 * verify() sets the order of work. inittables indexes top-level nodes in m_topnodest. opmodes,
 * freqtypes and freq_opmodes then build the OpModeKey, FreqTypeKey and combined
 * "FreqTypeKey;OpModeKey" tables that nearly every later check uses to expand empty key lists and
 * to filter keys. Convolution, synthesizer formula, configuration, correction and CBUS checks each
 * read those tables and fill further shared hashtables. Later steps read what earlier ones stored,
 * so reordering the calls in verify() changes the results.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

using melvania.lib;
using melvania.lib.RelPRV;

using norlania.lib.math;

namespace zendenix.verify
{
	/// <summary>
	/// Verifier for one XmlDocument. Tables are created in inittables, which verify() calls first,
	/// so instance state is only meaningful during or after a verify() call.
	/// </summary>
	public class rprverify : rprverifyDeflection
	{
		/// <summary>
		/// Lists the same sixteen AmbTypeKey values that chk_cfg's switch handles by name.
		/// </summary>
		static string[] Abmtypes = new string[] {
			"1xL", "1xH", "1xH1", "1xLH", "1xLH1", "1xL2H", "1xLHH",
			"2xH", "2x1", "2xLH", "2xLH1", "LH+H", "LH+H_Oct", "LH+H1_Oct",
			"3xH", "3x1"
		};

		/// <summary>
		/// The only FreqTypeKey values that freqtypes and ht_freq_opmodes accept; the ArrayList
		/// copy exists for its Contains lookup.
		/// </summary>
		static string[] Fks = new string[] {"FL", "FL1", "FL2", "FH0", "FH1"};
		static ArrayList Freqkeys = new ArrayList(Fks);

		/// <summary>
		/// Three-slot patterns for chk_freq_amb_keys, with slot 0, 1 and 2 standing for FL, FH0 and
		/// FH1 as in f_l01. A named slot means that key must exist for the operation mode; a null
		/// slot means it must not. FL1 and FL2 never appear in any pattern.
		/// </summary>
		static string[] f_lnn = new string[] {"FL", null, null};
		static string[] f_n0n = new string[] {null, "FH0", null};
		static string[] f_nn1 = new string[] {null, null, "FH1"};
		static string[] f_l0n = new string[] {"FL", "FH0", null};
		static string[] f_ln1 = new string[] {"FL", null, "FH1"};
		static string[] f_l01 = new string[] {"FL", "FH0", "FH1"};

		/// <summary>
		/// When true, the RefDividerA 6..14 range is enforced, the MultiplierS-MultiplierH = 20
		/// rule is skipped, and an LFDevice is checked rather than forbidden.
		/// </summary>
		private bool m_is_ba83;
		/// <summary>
		/// Overwritten from the ADC module's ConvolutionMode attribute. Modes C4, C5 and C7 allow
		/// convolution device 2 and extra LF formula checks; only C7 allows device 3.
		/// </summary>
		private string m_convmode = "A0";
		/// <summary>
		/// Set by frequency() when any top node's element name starts with "cbusmod:RF_"; it gates
		/// chk_HF and the missing-device reports in chk_fparam.
		/// </summary>
		private bool m_has_rf;
		/// <summary>
		/// Filled while walking hwc:CommonParameters elements, so after the loop they hold the
		/// values of the last such element.
		/// </summary>
		private int m_idiva, m_isyndiv, m_imindiv, m_imaxdiv;

		/// <summary>
		/// Searched in this order by GetADC; the first key present in m_topnodest decides which
		/// module is used.
		/// </summary>
		static string[] ADC_modules = new string[] { "hwc:BA83", "hwc:BA88" };
	
		/// <summary>
		/// Maps an OpModeKey to an ArrayList of frequencies computed by the LF/HF formula checks.
		/// It is recreated in chk_frequency and read by chk_frequency_in_cfg.
		/// </summary>
		private Hashtable m_freqopmodevalst;

		/// <summary>
		/// m_ambt maps AmbTypeKey to its node; m_cbust maps a CBUSParameter name to a table of
		/// OpModeKey to node; m_conft maps ConfKey to its Configuration node.
		/// </summary>
		private Hashtable m_ambt, m_cbust, m_conft;
		/// <summary>
		/// m_commpart and m_dev_oft are keyed by "FreqTypeKey;OpModeKey". m_commpart points at
		/// CommonParameters nodes; m_dev_oft records which pairs an HF or LF device already covers.
		/// m_freqtypet maps FreqTypeKey to its Frequency node. m_convdevh0..3 hold pairs per
		/// convolution device ID.
		/// </summary>
		private Hashtable m_commpart, m_dev_oft, m_freqtypet,
			m_convdevh0 = new Hashtable(), m_convdevh1 = new Hashtable(),
			m_convdevh2 = new Hashtable(), m_convdevh3 = new Hashtable();


		/// <summary>
		/// Hashtable for all frequencies defined in any operation mode.
		/// </summary>
		public Hashtable m_freqtype_opmodet;
		/// <summary>
		/// Maps each OpModeKey to its OpMode node; an empty OpModeKey list anywhere else expands to
		/// all keys of this table.
		/// </summary>
		Hashtable m_opmodet;

		/// <summary>
		/// Only hands the document and the event handler to the base class; all tables are built
		/// later in inittables.
		/// </summary>
		public rprverify(XmlDocument xd, vfyerror.VfyEventHandler veh)
			: base(xd, veh)
		{
		}

		/// <summary>
		/// Amb types logic check
		/// </summary>
		void ambtypes() {

			// Obsolete group: its presence draws a warning, and its non-comment children are still
			// collected into m_ambt keyed by AmbTypeKey.
			XmlNode optop = (XmlNode) m_topnodest["OperationModes"];
			
			XmlNode n = testpath(optop, "ResolveAmbiguityGroup");
			if(n != null) {
				m_verrors.RaiseVfyEvent(n, eventcode.WARNING,
					"Obsolete element ResolveAmbiguityGroup; can be removed");
				n = n.FirstChild;
				while(n != null) {
					if(n.NodeType != XmlNodeType.Comment) {
						hashadd(n, "ResolveAmbiguity", "AmbTypeKey", m_ambt);
					}
					n = n.NextSibling;
				}
			}
		}

		/// <summary>
		/// Check AmpCorrection group
		/// </summary>
		void campcorr()
		{
			Hashtable ht = new Hashtable();

			// A missing group is not an error. For each child, only a leading text node is
			// checked, as a list of doubles.
			XmlNode c, n, xc = (XmlNode) m_topnodest["corrgrp:corr:AmpCorrectionGroup"];
			if(xc == null) return;
			n = xc.FirstChild;
			while(n != null) {
				c = n.FirstChild;
				if(c != null && c.NodeType == XmlNodeType.Text) {
					chk_doublelist(c);
				}
				n = n.NextSibling;
			}
		}

		/// <summary>
		/// CBUS check
		/// </summary>
		private void cbus_params()
		{
			Hashtable cht;

			XmlNode cl, cp, p;
			// Every hwc:CBUSParameter sharing a Name is merged into one per-name table, so
			// hash_opmodes reports an operation mode given twice for the same name even across
			// separate elements.
			cl = rprverifyBase.findpath((XmlNode) m_topnodest["hwc:HardwareSettings"],
				"hwc:CBUS_Settings", true);
			cp = cl = cl.FirstChild;
			string s;
			while(cp != null) {
				if(cp.NodeType == XmlNodeType.Element && cp.Name == "hwc:CBUSParameter") {
					s = attrvalue(cp, "Name");
					// An empty Name is reported and the element is not recorded, so it escapes the
					// later checks.
					if(s != "") {
						if(!m_cbust.Contains(s)) {
							m_cbust.Add(s, new Hashtable());
						}
						cht = (Hashtable) m_cbust[s];
						hash_opmodes(cp, cht);
					}
					else {
						m_verrors.RaiseVfyEvent(cp, eventcode.MINOR_ERROR,
							"Empty 'Name' for hwc:CBUSParameter");
					}
				}
				cp = cp.NextSibling;
			}
			
			// Maps each defined parameter name to its largest allowed value, taken from processor
			// nodes.
			Hashtable bits_ht = GetBitsHashtable();

			foreach(DictionaryEntry de in m_cbust) {
				cht = (Hashtable) de.Value;
				// Coverage is only checked for parameters with at least one mode but fewer than
				// all. For example, with modes M1, M2 and M3 and a parameter set for M1 and M2,
				// one error names M3. A table left empty is skipped.
				if(cht.Count > 0 && cht.Count != m_opmodet.Count) {
					foreach(DictionaryEntry op_mode in m_opmodet)
						if(!cht.Contains(op_mode.Key))
							m_verrors.RaiseVfyEvent(eventcode.ERROR,
							string.Format("CBUSParameter {0} is not defined for operation mode {1}", de.Key, op_mode.Key));
				}
				//Check CBUSParameter Bits
				if (!bits_ht.Contains(de.Key)) {
					m_verrors.RaiseVfyEvent(eventcode.ERROR,
							string.Format("CBUSParameter {0} is not defined in CBUSParameterDefinition", de.Key));
					continue;
				}

				// Holds 2^Bits - 1, for example Bits=4 gives 15, so Value=16 is reported as a
				// minor error while 15 passes.
				int maxVal = (int)bits_ht[de.Key];

				foreach(DictionaryEntry ht_value in cht)
				{
					// A missing or non-numeric Value is reported and skipped.
					int current;
					if(!int.TryParse(attrvalue((XmlNode)ht_value.Value, "Value"), out current)) {
						m_verrors.RaiseVfyEvent((XmlNode)ht_value.Value, eventcode.ERROR,
							string.Format("Invalid Value for CBUSParameter {0} in operation mode {1}", de.Key, ht_value.Key));
						continue;
					}
					if(current > maxVal)
						m_verrors.RaiseVfyEvent((XmlNode)ht_value.Value, eventcode.MINOR_ERROR,
							string.Format("CBUSParameter {0} = {1} for operation mode {2} is greater then {3}", de.Key, current.ToString(), ht_value.Key, maxVal.ToString()));
				}
			}
		}

		/// <summary>
		/// Reads hwc:CBUSParameterDefinition children of every "proc:" top node that inittables
		/// registered. The first definition of a Name wins; later ones are ignored without a
		/// report.
		/// </summary>
		private Hashtable GetBitsHashtable() 
		{
			Hashtable ht = new Hashtable();
			foreach(DictionaryEntry processor in m_topnodest)
			{
				if(!processor.Key.ToString().StartsWith("proc:")) continue;
				for (XmlNode child = ((XmlNode)processor.Value).FirstChild;
					child != null; child = child.NextSibling)
					if(child.NodeType == XmlNodeType.Element && child.Name == "hwc:CBUSParameterDefinition")
					{
						string ident = attrvalue(child, "Name");
						string bitsCount = attrvalue(child, "Bits");
						if(!ht.ContainsKey(ident))
						{
							int maxBits;
							// A Bits value that does not parse is reported and the name stays out
							// of the table, so cbus_params then reports that name as undefined.
							if(!int.TryParse(bitsCount, out maxBits)) {
								m_verrors.RaiseVfyEvent(child, eventcode.ERROR,
									"Invalid Bits value for hwc:CBUSParameterDefinition " + ident);
								continue;
							}
							// For example, Bits=8 gives 255 and Bits=0 gives 0.
							int maxValue = (int)Math.Pow(2, maxBits) - 1;
							ht.Add(ident, maxValue);
						}
					}
			}
			return ht;
		}
		
		/// <summary>
		/// Registers each child's frequency/mode pairs so that a duplicate inside the group is
		/// reported, then checks any leading text as a list of doubles.
		/// </summary>
		void cdistampl() 
		{
			XmlNode c, n, xc;
			Hashtable ht = new Hashtable();
			
			xc = (XmlNode) m_topnodest["corrgrp:corr:C.DistAmplGroup"];
			if(xc == null) return;
			n = xc.FirstChild;
			while(n != null) {
				hash_freq_opmodes(n, ht);
				c = n.FirstChild;
				if(c != null && c.NodeType == XmlNodeType.Text) {
					chk_doublelist(c);
				}
				n = n.NextSibling;
			}
		}

		void cdistdist() {

			bool error;
			int v;

			XmlNode c, n, xc;
			Hashtable ht = new Hashtable();
			
			xc = (XmlNode) m_topnodest["corrgrp:corr:C.DistDistGroup"];
			if(xc == null) return;
			n = xc.FirstChild;
			while(n != null) {

				hash_freq_opmodes(n, ht);

				// DCorrStart may be zero but not negative. The extra test runs only when the
				// attribute was read without error.
				v = intattrvalue(n, "DCorrStart", out error);
				if(!error && v < 0) {
					m_verrors.RaiseVfyEvent(n, eventcode.MINOR_ERROR,
						"Invalid DCorrStart value");
				}

				// DCorrStep must be strictly positive.
				v = intattrvalue(n, "DCorrStep", out error, numtype.POSITIVE);
				if(!error && v <= 0) {
					m_verrors.RaiseVfyEvent(n, eventcode.MINOR_ERROR,
						"Invalid DCorrStep value");
				}

				c = n.FirstChild;
				if(c != null && c.NodeType == XmlNodeType.Text) {
					chk_doublelist(c);
				}

				n = n.NextSibling;
			}
		}

		/// <summary>
		/// Check AmbTypeKey:OpModeKey/FreqTypeKey relation (convolution)
		/// </summary>
		/// <param name="n"></param>
		private void chk_cfg(XmlNode n) {

			Hashtable sht = new Hashtable(m_opmodet), fht;
			
			bool error, error1, error2, error3;
			char c;
			double d, d1, d2, d3;
			int i;

			// 'Passes' and OpModeKey are synonims, 'Passes' is kept for backward compatibility
			int passes = intattrvalue(n, "Passes", out error, numtype.POSITIVE);
			// Passes is read as a positive integer and may be at most 3.
			if(error || passes > 3) {
				m_verrors.RaiseVfyEvent(n, eventcode.ERROR, 
					"Invalid value: Passes="+passes);
			}

			string[] oms = splitkey(attrvalue(n, "OpModeKey"));
			// A Passes of 0 or an unreadable value skips this length comparison.
			if(passes > 0 && oms.Length != passes) {
				m_verrors.RaiseVfyEvent(n, eventcode.ERROR, 
					"'Passes' value does not match OpModeKey");
			}
			// The expected pass count is the leading digit of AmbTypeKey, for example "3xH" gives
			// 3. Keys starting with a letter, such as "LH+H_Oct", count as 2.
			string amb = attrvalue(n, "AmbTypeKey");
			c = amb[0];
			if(Char.IsDigit(c)) {
				i = c - 48;
			}
			else {
				i = 2;
			}
			if(passes != i) {
				m_verrors.RaiseVfyEvent(n, eventcode.ERROR, 
					"'Passes' value does not match AmbTypeKey");
			}

			// Points the helper checks below at this node, so their reports are attached to the
			// configuration under test.
			m_err_node = n;

			// s1 is the first mode. The two- and three-pass cases also index oms[1] and oms[2].
			string s1 = oms[0], s;
			switch(amb) {
				case "1xL":
					chk_freq_amb_keys(amb, oms[0], f_lnn);
					break;

				case "1xH":
					chk_freq_amb_keys(amb, oms[0], f_n0n);
					break;

				case "1xH1":
					chk_freq_amb_keys(amb, oms[0], f_nn1);
					break;

				// FL and FH0 must exist for the mode and FH1 must not. The FH0/FL ratio is checked
				// only when both values were read and cmp_freq returns false for the pair; for
				// example, FL=1e6 and FH0=5e6 give 5.
				case "1xLH":
					chk_freq_amb_keys(amb, oms[0], f_l0n);

					d = freqvalue("FL;"+s1, out error);
					d1 = freqvalue("FH0;"+s1, out error1);
					if(!(error || error1 || cmp_freq(d, d1))) {
						chk_int_freq_ratio(d1, d, "FH0/FL", amb);
					}
					break;

				// Same as 1xLH, with FH1 in place of FH0.
				case "1xLH1":
					chk_freq_amb_keys(amb, s1, f_ln1);

					d = freqvalue("FL;"+s1, out error);
					d1 = freqvalue("FH1;"+s1, out error1);
					if(!(error || error1 || cmp_freq(d, d1))) {
						chk_int_freq_ratio(d1, d, "FH1/FL", amb);
					}
					break;

				// All three frequencies are required. After the distinctness and closeness checks,
				// d2 becomes FH1-FH0; for example, FL=1, FH0=10 and FH1=11 give ratios 10/1=10 and
				// 1/1=1.
				case "1xL2H":
					chk_freq_amb_keys(amb, oms[0], f_l01);

					d = freqvalue("FL;"+s1, out error);
					d1 = freqvalue("FH0;"+s1, out error1);
					d2 = freqvalue("FH1;"+s1, out error2);
					if(error || error1 || error2) {
						break;
					}
					// chk_freq_set returns true after reporting an equal pair, and the ratio
					// checks are then skipped to avoid dividing by a zero difference.
					if(chk_freq_set(new double[] { d, d1, d2 })) {
						break;
					}
					chk_freq_close(d1, d2, amb);
					d2 -= d1;
					chk_int_freq_ratio(d1, d2,
						"FH0/(FH1-FH0)", amb);
					chk_int_freq_ratio(d2, d,
						"(FH1-FH0)/FL", amb);
					break;

				// All three frequencies are required and must form whole-number steps, for example
				// FL=1, FH0=4 and FH1=16 give ratios 4 and 4.
				case "1xLHH":
					chk_freq_amb_keys(amb, s1, f_l01);

					d = freqvalue("FL;"+s1, out error);
					d1 = freqvalue("FH0;"+s1, out error1);
					d2 = freqvalue("FH1;"+s1, out error2);
					if(error || error1 || error2) {
						break;
					}
					if(chk_freq_set(new double[] { d, d1, d2 })) {
						break;
					}
					chk_int_freq_ratio(d2, d1, 
						"FH1/FH0", amb);
					chk_int_freq_ratio(d1, d,
						"FH0/FL", amb);
					break;

				// Each of the two modes must have only FH0. For example, 0.FH0=10 and 1.FH0=11
				// give a ratio of 10/(11-10)=10.
				case "2x1":
				case "2xH":
					chk_freq_amb_keys(amb, s1, f_n0n);
				
					chk_freq_amb_keys(amb, oms[1], f_n0n);

					d = freqvalue("FH0;"+s1, out error);
					d1 = freqvalue("FH0;"+oms[1], out error1);
					if(error || error1 || cmp_freq(d, d1)) {
						break;
					}
					chk_int_freq_ratio(d, d1-d,
						"0.FH0/(1.FH0-0.FH0)", amb);
					break;

				// Each mode needs FL and FH0 but not FH1. For example, 0.FL=2, 0.FH0=20, 1.FL=1
				// and 1.FH0=18 give 20/2=10, 2/2=1 and 2/1=2.
				case "2xLH":
					chk_freq_amb_keys(amb, s1, f_l0n);
					chk_freq_amb_keys(amb, oms[1], f_l0n);

					d = freqvalue("FL;"+s1, out error);
					d1 = freqvalue("FH0;"+s1, out error1);
					d2 = freqvalue("FL;"+oms[1], out error2);
					d3 = freqvalue("FH0;"+oms[1], out error3);

					if(error || error1 || error2 || error3) {
						break;
					}
					if(chk_freq_set(new double[] { d, d1, d2, d3 })) {
						break;
					}
					chk_int_freq_ratio(d1, d1-d3,
						"0.FH0/(0.FH0-1.FH0)", amb);
					chk_int_freq_ratio(d1-d3, d,
						"(0.FH0-1.FH0)/0.FL", amb);
					chk_int_freq_ratio(d, d2, 
						"0.FL/1.FL", amb);
					break;

				// Same as 2xLH, with FH1 in place of FH0 in both modes.
				case "2xLH1":
					chk_freq_amb_keys(amb, s1, f_ln1);
					chk_freq_amb_keys(amb, oms[1], f_ln1);

					d = freqvalue("FL;"+s1, out error);
					d1 = freqvalue("FH1;"+s1, out error1);
					d2 = freqvalue("FL;"+oms[1], out error2);
					d3 = freqvalue("FH1;"+oms[1], out error3);

					if(error || error1 || error2 || error3) {
						break;
					}
					if(chk_freq_set(new double[] { d, d1, d2, d3 })) {
						break;
					}
					chk_int_freq_ratio(d1, d1-d3,
						"0.FH1/(0.FH1-1.FH1)", amb);
					chk_int_freq_ratio(d1-d3, d,
						"(0.FH1-1.FH1)/0.FL", amb);
					chk_int_freq_ratio(d, d2, 
						"0.FL/1.FL", amb);
					break;

				// The first mode has FL and FH0 and the second only FH0. The two FH0 values must
				// also lie within a factor of about 1.5 of each other before the difference ratios
				// are checked.
				case "LH+H":
					chk_freq_amb_keys(amb, oms[0], f_l0n);
					chk_freq_amb_keys(amb, oms[1], f_n0n);

					d = freqvalue("FL;"+s1, out error);
					d1 = freqvalue("FH0;"+s1, out error1);
					d2 = freqvalue("FH0;"+oms[1], out error2);
					if(error || error1 || error2) {
						break;
					}
					if(chk_freq_set(new double[] { d, d1, d2 })) {
						break;
					}
					chk_freq_close(d1, d2, amb);
					chk_int_freq_ratio(d1, d1-d2,
						"0.FH0/(0.FH0-1.FH0)", amb);
					chk_int_freq_ratio(d1-d2, d,
						"(0.FH0-1.FH0)/0.FL", amb);
					break;

				// Unlike LH+H, the frequencies must be whole multiples of one another rather than
				// being spaced by a difference, for example 0.FL=1, 0.FH0=2 and 1.FH0=4.
				case "LH+H_Oct":
					chk_freq_amb_keys(amb, s1, f_l0n);
					chk_freq_amb_keys(amb, oms[1], f_n0n);

					d = freqvalue("FL;"+s1, out error);
					d1 = freqvalue("FH0;"+s1, out error1);
					d2 = freqvalue("FH0;"+oms[1], out error2);
					if(error || error1 || error2) {
						break;
					}
					if(chk_freq_set(new double[] { d, d1, d2 })) {
						break;
					}
					chk_int_freq_ratio(d2, d1,
						"1.FH0/0.FH0", amb);
					chk_int_freq_ratio(d1, d,
						"0.FH0/0.FL", amb);
					break;

				// Like LH+H_Oct, but the second mode uses FH1 instead of FH0.
				case "LH+H1_Oct":
					chk_freq_amb_keys(amb, s1, f_l0n);
					chk_freq_amb_keys(amb, oms[1], f_nn1);

					d = freqvalue("FL;"+s1, out error);
					d1 = freqvalue("FH0;"+s1, out error1);
					d2 = freqvalue("FH1;"+oms[1], out error2);
					if(error || error1 || error2) {
						break;
					}
					if(chk_freq_set(new double[] { d, d1, d2 })) {
						break;
					}
					chk_int_freq_ratio(d2, d1,
						"1.FH1/0.FH0", amb);
					chk_int_freq_ratio(d1, d,
						"0.FH0/0.FL", amb);
					break;

				// Each of the three modes has only FH0.
				case "3xH":
				case "3x1":
					chk_freq_amb_keys(amb, s1, f_n0n);
				
					chk_freq_amb_keys(amb, oms[1], f_n0n);

					chk_freq_amb_keys(amb, oms[2], f_n0n);

					d = freqvalue("FH0;"+s1, out error);
					d1 = freqvalue("FH0;"+oms[1], out error1);
					d2 = freqvalue("FH0;"+oms[2], out error2);
					if(error || error1 || error2) {
						break;
					}
					if(chk_freq_set(new double[] { d, d1, d2 })) {
						break;
					}
					// Offsets from the first mode's FH0. For example, 100, 110 and 105 give
					// offsets 10 and 5, so the ratios are 100/10=10 and 10/5=2.
					d1 -= d; d2 -= d;
					chk_int_freq_ratio(d, d1,
						"0.FH0/(1.FH0-0.FH0)", amb);
					chk_int_freq_ratio(d1, d2,
						"(1.FH0-0.FH0)/(2.FH0-0.FH0)", amb);
					break;

				// Any key outside these cases is one error; no frequency checks run for it.
				default:
					m_verrors.RaiseVfyEvent(n, eventcode.ERROR, 
						"Unknown AmbTypeKey: "+amb);
					break;
			}
		}

		/// <summary>
		/// Check if correction is defined for all opmodes in the hashtable.
		/// <param name="xn">XmlNode for error output</param>
		/// <param name="s">Correction node name</param>
		/// <param name="ht">Hashtable to check</param>
		/// </summary>
		private void chk_corr4all(XmlNode xn, string s, Hashtable ht) {

			// Removes every key in ht from a copy of the frequency/mode keys, and reports whatever
			// is left as a pair with no correction. An empty ht returns silently. A key of ht that
			// is not a known pair throws rather than reporting.
			string str;
			ArrayList corrKeys = new ArrayList(ht.Keys);
			if(corrKeys.Count == 0) return;
			ArrayList opmodes = new ArrayList(m_freqtype_opmodet.Keys);
			for(;;) {
				str = (string) corrKeys[0];
				if(!opmodes.Contains(str)) {
					throw new Exception("Bad hashtable for node "+xn.Name);
				}
				corrKeys.RemoveAt(0);
				opmodes.Remove(str);
				if(corrKeys.Count <= 0 || opmodes.Count <= 0) {
					break;
				}
			}
			if(opmodes.Count > 0) {
				foreach(object o in opmodes) {
					m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, 
						"No "+s+" correction for '"+(string) o+"'");
				}
			}
		}

		/// <summary>
		/// Check that all Device params have txt params
		/// </summary>
		void chk_fparam() {
			Hashtable fht;
			string s;
			// Removes every pair an HF or LF device covered from a copy of all frequency/mode
			// pairs. A device key missing from that copy throws.
			fht = new Hashtable(m_freqtype_opmodet);  
			foreach(DictionaryEntry de in m_dev_oft){
				if(!fht.Contains(de.Key)){
					throw new Exception("Key not found in freq+opmode table: "+de.Key);
				}
				fht.Remove(de.Key);
			}
			// Leftover pairs are reported only when an RF module exists. The second character of
			// the key picks the device name, so "FL;M1" produces "No LFDevice_Parameters" and
			// "FH0;M1" produces "No HFDevice_Parameters".
			if(m_has_rf){
				foreach(DictionaryEntry de in fht){
					s = (string) de.Key;
					m_verrors.RaiseVfyEvent((XmlNode) de.Value,
						eventcode.MINOR_ERROR, "No "+s[1]+
						"FDevice_Parameters for: "+s);
				}
			}
		}
	
		/// <summary>
		/// Check correspondence of freq+opmode with opmodetable
		/// </summary>
		void chk_freq4opmode() {
			// Strips each "FreqTypeKey;OpModeKey" key to its mode, for example "FL;M1" becomes
			// "M1", and crosses that mode off a copy of the mode table. Any mode left has no
			// frequency and is reported.
			Hashtable ht;
			ht = new Hashtable(m_opmodet);
			int i;
			string s;
			foreach(DictionaryEntry de in m_freqtype_opmodet){
				s = (string) de.Key;
				i = s.IndexOf(';');
				if(i < 0){
					m_verrors.RaiseVfyEvent(eventcode.SEVERE, 
						"Bad freq+opmode table entry: "+s);
					continue;
				}
				s = s.Substring(i+1);
				if(ht.Contains(s)){
					ht.Remove(s);
				}
			}
			foreach(DictionaryEntry de in ht) {
				m_verrors.RaiseVfyEvent((XmlNode) de.Value, eventcode.ERROR, 
					"No frequencies defined for opmode: "+de.Key);
			}
		}

		/// <summary>
		/// Check frequencies defined for AmbTypeKey
		/// </summary>
		/// <param name="amb"></param>
		/// <param name="om"></param>
		/// <param name="f"></param>
		void chk_freq_amb_keys(string amb, string om, string[] f) {
     
			// error is used here to mean that the pair exists in the frequency table. The pattern
			// slot only decides whether the pair must exist or must be absent, and the key tested
			// is always the canonical name from f_l01 in the same slot.
			bool error, defd;

			// Only a warning; the loop still runs over the array's actual length.
			if(f.Length != 3) {
				m_verrors.RaiseVfyEvent(eventcode.WARNING, 
					"FreqTypeKey array length must be 3");
			}
			string key;
			for(int i = 0; i < f.Length; i++) {
				key = f[i];
				defd = key != null && key != "";
				key = f_l01[i];
				error = m_freqtype_opmodet.Contains(key+";"+om);
				if(defd) {
					if(!error) {
						m_verrors.RaiseVfyEvent(m_err_node, eventcode.ERROR, 
							key+" must be defined for AmbTypeKey "+amb);
					}
				}
				else if(error) {
					m_verrors.RaiseVfyEvent(m_err_node, eventcode.ERROR,
						key+" invalid for AmbTypeKey "+amb);
				}
			}
		}

		/// <summary>
		/// Only reading Correction and Value matters here; the parsed values are discarded.
		/// </summary>
		void cgain() {
			bool error;
			Hashtable ht = new Hashtable();
			
			XmlNode n, xc = (XmlNode) m_topnodest["corrgrp:corr:C.GainGroup"];
			if(xc == null) return;
			n = xc.FirstChild;
			while(n != null) {
				if(n.NodeType != XmlNodeType.Comment) {
					hash_freq_opmodes(n, ht);
					intattrvalue(n, "Correction", out error);
					doubleattrvalue(n, "Value", out error, false);
				}
				n = n.NextSibling;
			}
			// Requires a C.Gain entry for every frequency/mode pair once any entry exists.
			chk_corr4all(n, "C.Gain", ht);
		}

		/// <summary>
		/// Check HF synthesisers for consistency
		/// </summary>
		void chk_HF() {
			
			bool error1, error2;

			int divs, m1s, dvs, m0s;
			int divh, m1h, dvh, m0h;
			int divk, mults, multh;
			double rs1, rs0, rh1, rh0;
			double fbase, fs, fh;
			string scomp;

			XmlNode fs_node, fp;
			// The FSYNTHESIZER oscillator supplies the limits for the signal side. Each min/max
			// pair is compared only when both values were read.
			fs_node = fp = (XmlNode) m_topnodest["proc:hwc:FSYNTHESIZER"];
			if(fp == null) {
				m_verrors.RaiseVfyEvent(eventcode.ERROR,
					"Element hwc:FSYNTHESIZER is not defined");
			}
			fp = rprverifyBase.findpath(fp, "hwc:Oscillators/hwc:Oscillator", true);
			dvh = intattrvalue(fp, "DividerMax", out error1, numtype.POSITIVE);
			divh = intattrvalue(fp, "DividerMin", out error2, numtype.POSITIVE);
			error1 |= error2;
			if(!error1 && divh > dvh) {
				m_verrors.RaiseVfyEvent(fp, eventcode.ERROR, 
					"HF signal: DividerMin > DividerMax");
			}
			m1h = intattrvalue(fp, "MultiplierMax", out error1, numtype.POSITIVE);
			m0h = intattrvalue(fp, "MultiplierMin", out error2, numtype.NONNEGATIVE);
			error1 |= error2;
			if(!error1 && m0h > m1h) {
				m_verrors.RaiseVfyEvent(fp, eventcode.ERROR, 
					"HF signal: MultiplierMin > MultiplierMax");
			}

			rh1 = doubleattrvalue(fp, "ReferenceHigh", out error1, numtype.POSITIVE, false);
			rh0 = doubleattrvalue(fp, "ReferenceLow", out error2, numtype.NONNEGATIVE, false);

			if(!error1 && !error2 && rh0 > rh1) {
				m_verrors.RaiseVfyEvent(fp, eventcode.ERROR, 
					"HF signal: ReferenceHigh < ReferenceLow");
			}

			// Maps each allowed DivK to its hwc:OutputDivider node for the signal synthesizer.
			Hashtable fht = filter_range(fp);

			// HF heterodine check

			fp = rprverifyBase.findpath(
				(XmlNode) m_topnodest["proc:hwc:RSYNTHESIZER"],
				"hwc:Oscillators/hwc:Oscillator", true);

			divs = intattrvalue(fp, "DividerMax", out error1, numtype.POSITIVE);
			dvs = intattrvalue(fp, "DividerMin", out error2, numtype.POSITIVE);
			error1 |= error2;
			if(!error1 && dvs > divs) {
				m_verrors.RaiseVfyEvent(fp, eventcode.ERROR, 
					"HF heterodyne: DividerMin > DividerMax");
			}
			m1s = intattrvalue(fp, "MultiplierMax", out error1, numtype.POSITIVE);
			m0s = intattrvalue(fp, "MultiplierMin", out error2, numtype.NONNEGATIVE);
			error1 |= error2;
			if(!error1 && m0s > m1s) {
				m_verrors.RaiseVfyEvent(fp, eventcode.ERROR, 
					"HF heterodyne: MultiplierMin > MultiplierMax");
			}

			rs1 = doubleattrvalue(fp, "ReferenceHigh", out error1, numtype.POSITIVE, false);
			rs0 = doubleattrvalue(fp, "ReferenceLow", out error2, numtype.NONNEGATIVE, false);

			if(!error1 && !error2 && rs0 > rs1) {
				m_verrors.RaiseVfyEvent(fp, eventcode.ERROR, 
					"HF heterodyne: ReferenceHigh < ReferenceLow");
			}

			Hashtable ft = filter_range(fp);


			XmlNode xn = (XmlNode) m_topnodest["hwc:HardwareSettings"];
			// The first hwc:HFDevice is found by path; its siblings are then walked and filtered
			// by name, so every HFDevice element is visited.
			fp = rprverifyBase.findpath(xn, "hwc:HFDevice", true);

			double lfls, lfws, lflh, lfwh;
			string s;
			for(; fp != null; fp = fp.NextSibling) {
				if(fp.Name != "hwc:HFDevice") continue;
				xn = fp;

				xn = xn.FirstChild;

				for(; xn != null; xn = xn.NextSibling) {

					if(xn.NodeType != XmlNodeType.Element ||
						xn.Name != "hwc:HFDevice_Parameters") {
						continue;
					}
				
					// Pairs this parameter node covers. FL keys are reported, and only FH keys are
					// expected here.
					Hashtable op_ht = ht_freq_opmodes(xn);
					foreach(DictionaryEntry de in op_ht)
					{
						if(((string)de.Key).StartsWith("FL"))
							m_verrors.RaiseVfyEvent(xn, eventcode.ERROR,
								"FreqTypeKey FL are not allowed in hwc:HFDevice_Parameters");
					}

					bool cross_dvr_switch = boolattrvalue(
						xn, "Active", out error1);
					if(!error1 && !cross_dvr_switch) {
						m_verrors.RaiseVfyEvent(xn, eventcode.WARNING, 
							"HF synthesizer is not active");
					}
				
					mults = intattrvalue(xn, "MultiplierS", out error1, numtype.NONNEGATIVE);
					if(!error1) {
						chk_range(mults, m0h, m1h, xn, "HF signal: MultiplierS");
					}	
					
					multh = intattrvalue(xn, "MultiplierH", out error1, numtype.NONNEGATIVE);
					if(!error1) {
						chk_range(multh, m0s, m1s, xn, "HF heterodyne: MultiplierH");
					}

					// DivK defaults to 1 when absent; a present value must be 1, 2, 4 or 8.
					if(xn.Attributes["DivK"] != null) {
						divk = intattrvalue(xn, "DivK", out error1, numtype.POSITIVE);
						if(!error1 && bad_divk(divk)) {
							m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, 
								"HF signal: invalid DivK value: "+divk);
						}
					}
					else {
						divk = 1;
					}

					// For non-BA83 devices, for example MultiplierS=60 needs MultiplierH=40.
					if ( !m_is_ba83 && mults-multh != 20 )
							m_verrors.RaiseVfyEvent(xn, eventcode.ERROR,
								"Difference MultS-MultH must be 20");

					// A missing filter entry or an unreadable limit falls back to the range
					// 0..Double.MaxValue, so the later frequency range checks cannot fail for that
					// side.
					XmlNode tn = (XmlNode) fht[divk];
					if(tn == null) {
						m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, 
							"HF signal: no filter range specified for DivK="+divk);
						lflh = Double.MaxValue;
						lfwh = 0;
					}
					else {
						lflh = doubleattrvalue(tn, "HighFrequencyLimit",
							out error1, numtype.POSITIVE, false);
						lfwh = doubleattrvalue(tn, "LowFrequencyLimit",
							out error2, numtype.NONNEGATIVE, false);
						if(!error1 && !error2 && lfwh > lflh) {
							m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, 
								"HF signal: HighFrequencyLimit < LowFrequencyLimit");
						}
						if(error1) {
							lflh = Double.MaxValue;
						}
						if(error2) {
							lfwh = 0.0;
						}
					}

					tn = (XmlNode) ft[divk];
					if(tn == null) {
						m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, 
							"HF signal: no filter range specified for DivK="+divk);
						lfls = Double.MaxValue;
						lfws = 0;
					}
					else {
						lfls = doubleattrvalue(tn, "HighFrequencyLimit", 
							out error1, numtype.POSITIVE, false);
						lfws = doubleattrvalue(tn, "LowFrequencyLimit",
							out error2, numtype.NONNEGATIVE, false);
						if(!error1 && !error2 && lfws > lfls) {
							m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, 
								"HF heterodine: HighFrequencyLimit < LowFrequencyLimit");
						}
						if(error1) {
							lfls = Double.MaxValue;
						}
						if(error2) {
							lfws = 0.0;
						}
					}

					if(mults <= multh) m_verrors.RaiseVfyEvent(xn, eventcode.ERROR,
						"HF: signal frequency must be above heterodine");

					// For each pair, the CommonParameters node with the same key supplies the
					// divider and the reference divider.
					foreach(DictionaryEntry de in op_ht)
					{
						s = (string) de.Key;

						tn = (XmlNode) m_commpart[s];
						m_isyndiv = intattrvalue(tn, "FSyntDivider",
							out error1, numtype.POSITIVE);

						fbase = m_fcrystal / intattrvalue(tn, "RefDividerA",
							out error1, numtype.POSITIVE);

						fh = doubleattrvalue((XmlNode) m_freqtype_opmodet[s], 
							"Value", out error1, numtype.POSITIVE, false);
						if(error1) continue;

						chk_range(fbase, rh0, rh1, 
							xn, "HF signal: reference"); 

						// For example, crystal 40e6 with RefDividerA 10 gives fbase 4e6. With
						// MultiplierS 60, FSyntDivider 4 and DivK 2, that is 4e6*60/4/2 = 30e6,
						// which is compared against the defined value.
						fs = fbase*mults/m_isyndiv/divk;
						if(cmp_freq(fh, fs)) {
							m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, 
								"HF: calculated="+fs+"; defined="+fh);
						}
						chk_range(fs, lfwh, lflh, xn, "HF signal: frequency");

						// The heterodyne uses the same reference and dividers with MultiplierH;
						// with MultiplierH 40 the example above gives 20e6.
						fs = fbase*multh/m_isyndiv/divk;
						chk_range(fbase, rs0, rs1, 
							xn, "HF heterodine: reference");
						chk_range(fs, lfws, lfls, xn, "HF heterodine: frequency");

						// Each pair may be claimed by only one device parameter node. The first
						// claim is kept for chk_fparam.
						if(m_dev_oft.Contains(de.Key)){
							m_verrors.RaiseVfyEvent(xn, eventcode.ERROR,
								"Multiple definition of HFDevice_Parameters for keys: "+(string)de.Key);
						}
						else{
							m_dev_oft.Add(de.Key, de.Value);
						}
					}
				}
			}
		}

		void chk_LF() {

			bool error1, error2;

			int divb;
			double fh, fb, fs;

			XmlNode xn, fp = (XmlNode) m_topnodest["hwc:HardwareSettings"];
			// Only the first hwc:LFDevice element's children are walked.
			xn = rprverifyBase.findpath(fp, "hwc:LFDevice", true);
			fp = xn.FirstChild;
			for(; fp != null; fp = fp.NextSibling) {
				if(fp.NodeType != XmlNodeType.Element ||
					fp.Name != "hwc:LFDevice_Parameters") {
					continue;
				}
  
				Hashtable op_ht = ht_freq_opmodes(fp);
				foreach(DictionaryEntry de in op_ht)
				{
					if(((string)de.Key).StartsWith("FH"))
						m_verrors.RaiseVfyEvent(fp, eventcode.ERROR,
							"FreqTypeKey FH0/FH1 are not allowed in hwc:LFDevice_Parameters");
				}

				// An unreadable RefDividerB skips the whole parameter node, including its
				// registration in m_dev_oft.
				divb = intattrvalue(fp, "RefDividerB",
					out error1, numtype.POSITIVE);
				if(error1) continue;
				foreach(DictionaryEntry de in op_ht) {
					fh = doubleattrvalue((XmlNode) m_freqtype_opmodet[de.Key], 
						"Value", out error1, numtype.POSITIVE, false);
					if(!error1) {
						// For example, crystal 40e6 with RefDividerB 400 gives 100e3.
						fs = m_fcrystal/divb;
						if(cmp_freq(fh, fs)) {
							m_verrors.RaiseVfyEvent(fp, eventcode.ERROR, 
								"LF: calculated="+fs+"; defined="+fh);
						}
					}
					if(m_dev_oft.Contains(de.Key)){
						m_verrors.RaiseVfyEvent(fp, eventcode.ERROR, 
							"Multiple definition of LFDevice_Parameters, key: "+(string)de.Key);
					}
					else{
						m_dev_oft.Add(de.Key, de.Value);
					}
				}
			}
		}

		/// <summary>
		/// Handles the groups named "C."+s+"Group". Each entry must carry an attribute named s,
		/// checked as a double list with the bounds 5 and 7 passed to chk_doublelist.
		/// </summary>
		private void cltemp(string s) {
			Hashtable ht = new Hashtable();
			XmlNode n = (XmlNode) m_topnodest["corrgrp:corr:C."+s+"Group"];
			if (n == null) return;

			n = n.FirstChild;
			while(n != null) {
				if(n.NodeType != XmlNodeType.Comment) {
					hash_freq_opmodes(n, ht);
					if(n != null)
						chk_doublelist((XmlNode)n.Attributes[s], 5, 7);
				}
				n = n.NextSibling;
			}
		}

		void cmarkerdata() {

			XmlNode dn, n, t, xc;
			Hashtable ht = new Hashtable();
			
			xc = n = (XmlNode) m_topnodest["corrgrp:corr:C.MarkerDataGroup"];
			if(xc == null) return;
			n = n.FirstChild;
			while(n != null) {
				if(n.NodeType != XmlNodeType.Comment) {
					hash_freq_opmodes(n, ht);
					t = n.Attributes["MarkerData"];
					// The list length must be a multiple of 3; for example, 9 values pass and 10
					// are reported.
					if(chk_doublelist(t)%3 != 0) {
						m_verrors.RaiseVfyEvent(t, eventcode.MINOR_ERROR, 
							"Length of MarkerData is not multiple of 3");
					}
				}
				n = n.NextSibling;
			}

			// Marker data is optional, but once some pairs have it, every pair must.
			if(ht.Count > 0 && ht.Count != m_freqtype_opmodet.Count) {
				foreach(DictionaryEntry de in m_freqtype_opmodet) {
					if(!ht.Contains(de.Key)) {
						m_verrors.RaiseVfyEvent(xc, eventcode.MINOR_ERROR, 
							"Operation mode "+de.Key+" has no marker data");
					}
				}
			}
		}

		/// <summary>
		/// Check configuration keys
		/// </summary>
		void configuration() {

			// Collects ConfigurationGroup elements first, then checks every Configuration in all
			// groups against one shared table. ConfKey and Name must therefore be unique across
			// groups, not just within a group.
			string con, s;
			ArrayList l = new ArrayList();
			Hashtable nht;

			XmlNode xn, n = (XmlNode) m_topnodest["Configurations"];
			xn = n;
			con = attrvalue(n, "Default");
			n = n.FirstChild;
			while(n != null) {
				if(n.NodeType == XmlNodeType.Element && 
					n.Name == "ConfigurationGroup") {
					l.Add(n);
				}
				n = n.NextSibling;
			}
			m_conft = new Hashtable();
			nht = new Hashtable();
			foreach(object o in l) {
				n = ((XmlNode) o).FirstChild;
				while(n != null) {
					if(n.NodeType == XmlNodeType.Element && 
						n.Name == "Configuration") {
						s = attrvalue(n, "ConfKey");
						// An empty ConfKey is reported but still stored, so a second empty key is
						// also reported as a duplicate.
						if(s == "") {
							m_verrors.RaiseVfyEvent(n, 
								eventcode.ERROR, "Empty ConfKey");
						}
						if(m_conft.Contains(s)) {
							m_verrors.RaiseVfyEvent(n, eventcode.ERROR, 
								"Duplicate ConfKey: "+s);
						}
						else {
							m_conft.Add(s, n);
						}
						s = attrvalue(n, "Name");
						if(s == "") {
							m_verrors.RaiseVfyEvent(n, 
								eventcode.MINOR_ERROR, "Empty configuration name");
						}
						if(nht.Contains(s)) {
							m_verrors.RaiseVfyEvent(n, eventcode.ERROR, 
								"Duplicate configuration name: "+s);
						}
						else {
							nht.Add(s, n);
						}
					}
					n = n.NextSibling;
				}
			}
            // The Default attribute must name an existing ConfKey; an empty Default only passes if
            // an empty ConfKey was stored.
            if ( !m_conft.Contains(con) )
            {
				m_verrors.RaiseVfyEvent(xn,
					eventcode.ERROR, "Default configuration not found: "+con);
            }
		}
		
		/// <summary>
		/// Check ConfigurationGroup names for duplication and emptiness
		/// </summary>
		void configurationgroup() {
			
			// Gathers ConfigurationGroup nodes by Name and warns when the empty name occurs.
			XmlNode n;
			Hashtable ht = new Hashtable();

			n = (XmlNode) m_topnodest["Configurations"];
			for(n = n.FirstChild; n != null; n = n.NextSibling) {
				if(n.NodeType != XmlNodeType.Comment) {
					hashadd(n, "ConfigurationGroup", "Name", ht);
				}
			}
			foreach(DictionaryEntry de in ht) {
				if((string) de.Key == "") {
					m_verrors.RaiseVfyEvent((XmlNode) de.Value, 
						eventcode.WARNING, "Empty ConfigurationGroup Name");
				}
			}
		}

		/// <summary>
		/// Check correctionames for consistency
		/// </summary>
		void coptxt() {
			bool error;
			double d;

			XmlNode n = (XmlNode) m_topnodest["corrgrp:corr:C.OptXTalkGroup"];

			if(n == null) return;

			Hashtable ht = new Hashtable();
			n = n.FirstChild;
			while(n != null) {
				if(n.NodeType != XmlNodeType.Comment) {
					hash_freq_opmodes(n, ht);

					d = doubleattrvalue(n, "OptXTX", out error, true);
					// The limit is exclusive, so 32767.5 passes while 32768 and -32768 are
					// reported.
					if(!error && Math.Abs(d) >= 32768) {
						m_verrors.RaiseVfyEvent(n, eventcode.ERROR,
							"Invalid OptXTX value");
					}
					d = doubleattrvalue(n, "OptXTY", out error, true);
					if(!error && Math.Abs(d) >= 32768) {
						m_verrors.RaiseVfyEvent(n, eventcode.ERROR,
							"Invalid OptXTY value");
					}
				}
				n = n.NextSibling;
			}
		}

		/// <summary>
		/// All corrections verifying;
		/// </summary>
		private void corrections() {

			// Every group check returns quietly when its group is absent. All of them rely on the
			// frequency/mode tables built earlier in verify().
			campcorr();
			cdistampl();
			cdistdist();
			cgain();
			cltemp("LTempBoard");
			cltemp("LTempLaser");
			cltemp("LTempReceiver");
			cmarkerdata();
			coptxt();
			cphaseinfo();
        }

		void cphaseinfo() {
			bool error;
			Hashtable ht = new Hashtable();
			
			XmlNode n, xc = (XmlNode) m_topnodest["corrgrp:corr:C.PhaseInfoGroup"];
			if(xc == null) return;
			n = xc.FirstChild;
			while(n != null) {
				if(n.NodeType != XmlNodeType.Comment) {
					hash_freq_opmodes(n, ht);
					doubleattrvalue(n, "PhZ", out error, false);
				}
				n = n.NextSibling;
			}
			// Requires a C.PhaseInfo entry for every frequency/mode pair once any entry exists.
			chk_corr4all(n, "C.PhaseInfo", ht);
		}

		/// <summary>
		/// Check dvr filter frequencies 
		/// </summary>
		/// <param name="xn"></param>
		/// <returns></returns>
		Hashtable filter_range(XmlNode xn) {

			// A null node yields an empty table, so every later DivK lookup misses.
			bool error;

			Hashtable ht = new Hashtable();
			int v;

			if(xn != null) {
				for(xn = xn.FirstChild; xn != null; xn = xn.NextSibling) {
					if(xn.NodeType != XmlNodeType.Element ||
						xn.Name != "hwc:OutputDivider") {
					continue;
				}
					v = intattrvalue(xn, "DivK", out error, numtype.POSITIVE);
					if(!error) {
						if(bad_divk(v)) {
							m_verrors.RaiseVfyEvent(xn, eventcode.ERROR,
								"Invalid DivK value: "+v);
						}
						else {
							// A second OutputDivider with the same allowed DivK makes
							// Hashtable.Add throw ArgumentException.
							ht.Add(v, xn);
						}
					}
				}
			}
			return ht;
		}

		/// <summary>
		/// Extend freqcheck method of 'class rprverifyBase'
		/// to check hashtable m_freqtypet instead of
		/// another ArrayList
		/// <param name="s">the string to check</param>
		/// </summary>
		private bool freqcheck(string s) {
			// Passed to chk_keylist as a delegate, so FreqTypeKey values are checked against the
			// keys read by freqtypes.
			return htcheck(s, m_freqtypet);
		}

		/// <summary>
		/// Verify all frequency types.
		/// Fill hashtable m_freqtypet with this type frequencies.
		/// </summary>
		private void freqtypes() {

			// The keys gathered from the group's Order attribute must be legal names. Each
			// Frequency child's FreqTypeKey must be legal too; a legal key missing from the Order
			// list only draws a warning.
			XmlNode fq, n = (XmlNode) m_topnodest["OperationModes"];
			fq = rprverifyBase.findpath(n, "FrequencyGroup", true);
			if(fq != null) {
				Hashtable ht = new Hashtable();
				hashadd(fq, "FrequencyGroup", "Order", ht);
				foreach(DictionaryEntry de in ht) {
					if(!Freqkeys.Contains(de.Key)) {
						m_verrors.RaiseVfyEvent((XmlNode) de.Value, 
							eventcode.ERROR, "Illegal FreqTypeKey: "+de.Key);
					}
				}
				fq = fq.FirstChild;
				while(fq != null) {
					if(fq.NodeType != XmlNodeType.Comment) {
						hashadd(fq, "Frequency", "FreqTypeKey", m_freqtypet, false);
					}
					fq = fq.NextSibling;
				}
				foreach(DictionaryEntry de in m_freqtypet){
					if(!Freqkeys.Contains(de.Key)){
						m_verrors.RaiseVfyEvent((XmlNode) de.Value, 
							eventcode.ERROR, "Illegal FreqTypeKey: "+de.Key);
					}
					else if(!ht.Contains(de.Key)){
						m_verrors.RaiseVfyEvent((XmlNode) de.Value, 
							eventcode.WARNING, 
							"FreqTypeKey not in 'Order list': "+de.Key);
					}
				}
			}
		}

		/// <summary>
		/// check frequency for HF synthesizer
		/// </summary>
		/// <param name="_convdevh"></param>
		void chk_freqforulaHF(Hashtable _convdevh)
		{
			// For each pair of convolution device 1, recomputes the HF frequency from the crystal,
			// multiplier and dividers and compares it with the defined value. Each result is also
			// recorded per operation mode for chk_frequency_in_cfg.
			bool error;
			double crystal = m_fcrystal;
			Hashtable psht = new Hashtable();

			XmlNode psn = rprverifyBase.findpath((XmlNode)m_topnodest["hwc:HardwareSettings"], "hwc:HFDevice/hwc:HFDevice_Parameters", false);
			if(psn == null) {
				m_verrors.RaiseVfyEvent((XmlNode) m_topnodest["hwc:HardwareSettings"], eventcode.ERROR, "HardwareSettings should contain hwc:HFDevice/hwc:HFDevice_Parameters");
				return;
			}

			// Maps OpModeKey to its HFDevice_Parameters node, so only the mode part of each pair
			// picks the device parameters.
			for(; psn != null; psn = psn.NextSibling) {
				if(psn.NodeType == XmlNodeType.Element && psn.Name == "hwc:HFDevice_Parameters") {
						hashadd(psn, "hwc:HFDevice_Parameters", "OpModeKey", psht);
				}
			}

			int I_DivAA, M, MA, MB, DivK;
			double value1, value2;
			ArrayList valst;
			string opt, id;
			XmlNode psn1, psn2;
			foreach(DictionaryEntry de in _convdevh) {
				opt = (string)de.Key;
				// A pair without CommonParameters ends the whole check, leaving any remaining
				// pairs unchecked.
				if(!m_commpart.Contains(opt)) {
					m_verrors.RaiseVfyEvent((XmlNode) m_topnodest["hwc:HardwareSettings"], eventcode.ERROR, "HardwareSettings should contain hwc:CommonParameters for:" + opt);
					return;
				}
				psn = (XmlNode)m_commpart[opt];
				psn1 = (XmlNode) de.Value;
				int WL = intattrvalue(psn, "WindowLength", out error, numtype.POSITIVE);
				int NP = intattrvalue(psn1, "NPeriods", out error, numtype.POSITIVE);
				I_DivAA = intattrvalue(psn, "RefDividerA", out error, numtype.POSITIVE);
				M = intattrvalue(psn, "FSyntDivider", out error, numtype.POSITIVE);
				value1 = doubleattrvalue((XmlNode)m_freqtype_opmodet[opt], "Value", out error, false);
				string om = opt.Substring(opt.IndexOf(';')+1);
				if(!psht.Contains(om)) {
					m_verrors.RaiseVfyEvent((XmlNode) m_topnodest["hwc:HardwareSettings"], eventcode.ERROR, "HardwareSettings should contain hwc:HFDevice_Parameters for:" + om);
					continue;
				}
				psn2 = (XmlNode) psht[om];
				MA = intattrvalue(psn2, "MultiplierS", out error, numtype.POSITIVE);
				MB = intattrvalue(psn2, "MultiplierH", out error, numtype.POSITIVE);
				DivK = 1;
				if(psn2.Attributes["DivK"] != null) {
					DivK = intattrvalue(psn2, "DivK", out error, numtype.POSITIVE);
					if(error) continue;
				}
				// For example, crystal 40e6, MultiplierS 60, RefDividerA 10, FSyntDivider 4 and
				// DivK 1 give 40e6*60/40 = 60e6.
				value2 = crystal * MA / (I_DivAA * M * DivK);

				if(m_freqopmodevalst[om] == null) m_freqopmodevalst[om] = new ArrayList();
				valst = (ArrayList) m_freqopmodevalst[om];
				valst.Add(value2);

				double dv = Math.Abs(value2 - value1);
				// The tolerance is 1e-5 of the defined value, for example 600 for 60e6.
				if(dv > value1 * 0.00001) {
					m_verrors.RaiseVfyEvent(psn1, eventcode.MINOR_ERROR,
						"Too big Abs(Freq.Value – FCr * SMult / (RDA * FDiv * K)): "+dv+" for "+opt);
				}

				// Both sides are divided as doubles, so a fraction such as NP 3 with WL 8 is not
				// truncated to 0.
				if(((double)NP / WL) != ((double)(MA-MB)/(I_DivAA*M*DivK))) {
					m_verrors.RaiseVfyEvent((XmlNode) m_topnodest["hwc:HardwareSettings"], eventcode.ERROR,
						"NP / WL != (SMult - HMult) / (RDA * FDiv * K) for:" + om);						
				}
			}
		}

		/// <summary>
		/// check frequency for LF synthesizer
		/// </summary>
		/// <param name="_convdevh"></param>
		void chk_freqforulaLF(Hashtable _convdevh)
		{
			// Works like chk_freqforulaHF for LF pairs. In modes C4, C5 and C7, BitGenDeviceBR18
			// parameters stand in when no LFDevice_Parameters exist.
			bool error;
			double fc0 = m_fcrystal;
			Hashtable psht = new Hashtable();
			bool useBR18 = (m_convmode == "C4"
				|| m_convmode == "C5"
				|| m_convmode == "C7");

			bool checkBR18 = false;
			XmlNode psn = rprverifyBase.findpath((XmlNode)m_topnodest["hwc:HardwareSettings"], "hwc:LFDevice/hwc:LFDevice_Parameters", false);
			if(psn == null && useBR18) {
				psn = rprverifyBase.findpath((XmlNode)m_topnodest["hwc:HardwareSettings"], "hwc:BitGenDeviceBR18/hwc:BitGenDeviceBR18_Parameters", true);
				for(; psn != null; psn = psn.NextSibling) {
					if(psn.NodeType == XmlNodeType.Element && psn.Name == "hwc:BitGenDeviceBR18_Parameters") {
						hashadd(psn, "hwc:BitGenDeviceBR18_Parameters", "OpModeKey", psht);
					}
				}
				checkBR18 = true;
			}else{
				for(; psn != null; psn = psn.NextSibling) {
					if(psn.NodeType == XmlNodeType.Element && psn.Name == "hwc:LFDevice_Parameters") {
						hashadd(psn, "hwc:LFDevice_Parameters", "OpModeKey", psht);
					}
				}
			}

			int WL, NP, RDB;
			double value1, value2, dv;
			ArrayList valst;
			string opt, om, id;
			XmlNode psn1, psn2;
			foreach(DictionaryEntry de in _convdevh) {
				opt = (string)de.Key;
				om = opt.Substring(opt.IndexOf(';')+1);
				if(!m_commpart.Contains(opt)) {
					m_verrors.RaiseVfyEvent((XmlNode) m_topnodest["hwc:HardwareSettings"], eventcode.ERROR, "HardwareSettings should contain hwc:CommonParameters for:" + opt);
					return;
				}
				psn = (XmlNode)m_commpart[opt];
				psn1 = (XmlNode) de.Value;
				WL = intattrvalue(psn, "WindowLength", out error, numtype.POSITIVE);
				NP = intattrvalue(psn1, "NPeriods", out error, numtype.POSITIVE);
				// For example, crystal 40e6 with NPeriods 1 and WindowLength 400 gives 100e3. The
				// value is recorded before the tolerance check, so it is kept even when out of
				// tolerance.
				value1 = (fc0 * NP) / WL;
				if(m_freqopmodevalst[om] == null) m_freqopmodevalst[om] = new ArrayList();
				valst = (ArrayList) m_freqopmodevalst[om];
				valst.Add(value1);
				value2 = doubleattrvalue((XmlNode)m_freqtype_opmodet[opt], "Value", out error, false);
				dv = Math.Abs(value1 - value2);

				if(dv > value2 * 0.00001) {
					m_verrors.RaiseVfyEvent(psn1, eventcode.MINOR_ERROR,
						"Too big Abs(Freq.Value –FCr*NP/WL): "+dv+" for "+opt);
				}
				// The message names BitGenDeviceBR18 even on the LFDevice path.
				if(!psht.Contains(om)) {
					m_verrors.RaiseVfyEvent((XmlNode) m_topnodest["hwc:HardwareSettings"], eventcode.ERROR, "HardwareSettings should contain hwc:BitGenDeviceBR18 for:" + om);
					continue;
				}
				psn2 = (XmlNode) psht[om];
				string s1;
				int RefDiv;
				int ratio;
				bool ok;
				if(checkBR18){
					int LS = intattrvalue(psn2, "LSequence", out error, numtype.POSITIVE);
					s1 = attrvalue(psn2, "NPeriods");
					List<int> l = norlania.lib.math.InvDouble.StringToIntList(s1, new Char[] { ' ' });
					// Integer division, so WL 400 with NP 3 gives 133.
					ratio = WL / NP;
					ok = false;
					// The ratio must equal LSequence divided by one NPeriods entry. For example,
					// LSequence 800 with entries 2 gives 400. With a single entry, a further
					// division by 3 or 5 is also accepted, which gives 133 or 80.
					for(int i = 0; i < l.Count; i++){
						int k = l[i];
						if(ratio == (LS/k)/1)
							{ok = true; break;}
						if(l.Count == 1 && (ratio == (LS/k)/3 || ratio == (LS/k)/5))
						{ok = true; break;}
					}
					if(!ok){
						m_verrors.RaiseVfyEvent((XmlNode) m_topnodest["hwc:HardwareSettings"], 
							eventcode.ERROR, "WL/NP!=L/T[c]/Cf for:" + om);
					}
				} else {
					RefDiv = intattrvalue(psn2, "RefDividerB", out error, numtype.POSITIVE);
					// The ratio must equal RefDividerB. In C4, C5 and C7 it may also equal
					// RefDividerB/3 or /5 in integer division; for example, RefDividerB 1200
					// accepts ratios 1200, 400 and 240.
					ratio = WL / NP;
					ok = false;
					if(ratio == RefDiv/1) 
					{ok = true;}
					else if(useBR18){
						if(ratio == RefDiv/3 || ratio == RefDiv/5)
						{ok = true;}
					}
					if(!ok){
						m_verrors.RaiseVfyEvent((XmlNode) m_topnodest["hwc:HardwareSettings"], 
							eventcode.ERROR, "WL/NP!=RDB/Cf for:" + om);
					}
				}
			}
		}

		/// <summary>
		/// check frequency in configurations
		/// </summary>
		void chk_frequency_in_cfg()
		{
			// Requires every operation mode named by a configuration to have at least one computed
			// frequency in m_freqopmodevalst. The first miss is FATAL and ends the check for all
			// configurations.
			ArrayList fA;
			foreach(DictionaryEntry de in m_conft) {
				XmlNode cf = (XmlNode)de.Value;

				string[] soms = splitkey(attrvalue(cf, "OpModeKey"));
				fA = new ArrayList();
				foreach(string om in soms) {
					ArrayList valst = m_freqopmodevalst[om] as ArrayList;
					if(valst == null) {
						m_verrors.RaiseVfyEvent(cf, eventcode.FATAL, "Convolution parametrs not def. for:" + om);
						return ;
					}
					fA.AddRange( (ICollection)valst );
				}
			}
		}

		/// <summary>
		/// Get the ADC module node
		/// </summary>
		XmlNode GetADC()
		{
			XmlNode fP;
			
			foreach(string st in ADC_modules)
			{
				if(m_topnodest.Contains(st))
				{
					fP = (XmlNode)m_topnodest[st];
					return fP;
				}
			}

			return null;
		}
		/// <summary>
		/// Reads the convolution mode and sorts every ConvDevice_Parameters pair into the table for
		/// its device ID. chk_frequency then runs the formula checks on those tables.
		/// </summary>
		void chk_convolutions()
		{
			XmlNode fP = GetADC();
			if(fP == null) return;
			bool error;
			string conmod = attrvalue(fP, "ConvolutionMode");
			if(conmod != null) m_convmode = conmod;

			m_convdevh0 = new Hashtable();
			m_convdevh1 = new Hashtable();
			m_convdevh2 = new Hashtable();
			m_convdevh3 = new Hashtable();
			int id;

			fP = rprverifyBase.findpath((XmlNode)m_topnodest["hwc:HardwareSettings"], "hwc:ConvDevice", true);
			if(fP == null) {
				m_verrors.RaiseVfyEvent(fP, eventcode.FATAL, "HardwareSettings should contain hwc:ConvDevice");
				return;
			}

			for(; fP != null; fP = fP.NextSibling) {
				if(fP.NodeType == XmlNodeType.Element && fP.Name == "hwc:ConvDevice") {
					id = intattrvalue(fP, "ID", out error, numtype.NONNEGATIVE);
					for(XmlNode psn = rprverifyBase.findpath(fP, "hwc:ConvDevice_Parameters", true); psn != null; psn = psn.NextSibling) {
						if(psn.NodeType == XmlNodeType.Element && psn.Name == "hwc:ConvDevice_Parameters") {
							// IDs 0 and 1 are always allowed. An active ID 2 outside C4/C5/C7, or
							// an active ID 3 outside C7, is FATAL, but its pairs are still stored.
							if(id == 0) {
								hash_freq_opmodes(psn, m_convdevh0);
							}
							else if(id == 1) {
								hash_freq_opmodes(psn, m_convdevh1);
							}
							else if(id == 2) {
								if( m_convmode != "C4"
									&& m_convmode != "C5"
									&& m_convmode != "C7" && boolattrvalue(psn, "Active", out error))
								m_verrors.RaiseVfyEvent(psn, eventcode.FATAL, "Wrong ID: " + id + " for mode:"+m_convmode);
								hash_freq_opmodes(psn, m_convdevh2);
							}
							else if(id == 3) {
								if(m_convmode != "C7" && boolattrvalue(psn, "Active", out error))
									m_verrors.RaiseVfyEvent(psn, eventcode.FATAL, "Wrong ID: " + id + " for mode:"+m_convmode);
								hash_freq_opmodes(psn, m_convdevh3);
							}
							else {
								m_verrors.RaiseVfyEvent(psn, eventcode.FATAL, "Wrong ID: " + id);
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Check crystal and synthesizer frequency parameters;
		/// </summary>
		void chk_frequency()
		{
			// Repeats the crystal and CommonParameters reading of frequency() so that m_fcrystal
			// and m_commpart are filled. It then runs the formula checks chosen by the convolution
			// mode.
			XmlNode fP = GetADC();
			if(fP == null) return;

			bool error1, error2;
			double fc1;

			string conmod;

			conmod = attrvalue(fP, "ConvolutionMode");
			if(conmod != null) m_convmode = conmod;

			m_fcrystal = doubleattrvalue(fP, "Fcrystal", out error2,
				numtype.POSITIVE, false);

			fc1 = m_fcrystal;

			m_imindiv = intattrvalue(fP, "MinRefDivider", out error1,
				numtype.POSITIVE);
			m_imaxdiv = intattrvalue(fP, "MaxRefDivider", out error2,
				numtype.POSITIVE);

			fP = rprverifyBase.findpath((XmlNode) m_topnodest["hwc:HardwareSettings"], 
				"hwc:CommonParameters", true);
			if(fP == null) {
				m_verrors.RaiseVfyEvent(fP, eventcode.ERROR,
					"HardwareSettings should contain hwc:CommonParameters");
				return;
			}
			for(; fP != null; fP = fP.NextSibling) {
				if(fP.NodeType == XmlNodeType.Element &&
					fP.Name == "hwc:CommonParameters") {

					m_isyndiv = intattrvalue(fP, "FSyntDivider",
						out error2, numtype.POSITIVE);
					// Once any FSyntDivider fails to parse, error1 stays set, and the range test
					// is skipped for all later CommonParameters elements.
					if(!error1) {
						if(m_isyndiv < m_imindiv || m_isyndiv > m_imaxdiv) {
							m_verrors.RaiseVfyEvent((XmlNode) fP.Attributes["FSyntDivider"], 
								eventcode.ERROR, "FSyntDivider not in valid range");
						}
					}
					error1 |= error2;
					m_idiva = intattrvalue(fP, "RefDividerA",
						out error2, numtype.POSITIVE);
					if(!error2) {
						// The 6..14 range is enforced only for BA83 devices.
						if(m_idiva < 6 || m_idiva > 14) {
							if(m_is_ba83) {
								m_verrors.RaiseVfyEvent( (XmlNode)fP.Attributes["RefDividerA"], 
									eventcode.ERROR, "Invalid RefDividerA value: "+m_idiva);
							}
						}
					}

					hash_freq_opmodes(fP, m_commpart);
				}
			}

			m_freqopmodevalst = new Hashtable();

			// Device 0 is always checked as LF and device 1 as HF; devices 2 and 3 only in the
			// modes that allow them.
			chk_freqforulaLF(m_convdevh0);
			if(conmod == "C4" ||conmod == "C5" ||conmod == "C7")
				chk_freqforulaLF(m_convdevh2);
			if(conmod == "C7")
				chk_freqforulaLF(m_convdevh3);
			chk_freqforulaHF(m_convdevh1);
		}

		/// <summary>
		/// Check all frequencies and devices
		/// </summary>
		void frequency() {

			// Scans every top node for a "cbusmod:RF_" name; inittables registers CBUS modules
			// under that prefix with their MODULE_ID.
			m_has_rf = false;
			bool error1, error2;
			XmlNode fP;
			foreach(DictionaryEntry de in m_topnodest) {
				fP = de.Value as XmlNode;
				if(fP != null && fP.Name.StartsWith("cbusmod:RF_")) {
					m_has_rf = true;
					break;
				}
			}

			fP = GetADC();
			if(fP == null) return;

			m_fcrystal = doubleattrvalue(fP, "Fcrystal", out error1,
				numtype.POSITIVE, false);

			double fc1 = m_fcrystal;
 
			m_imindiv = intattrvalue(fP, "MinRefDivider", out error2,
				numtype.POSITIVE);
			m_imaxdiv = intattrvalue(fP, "MaxRefDivider", out error1,
				numtype.POSITIVE);
			error1 |= error2;
			
			// Forced to true here, so in this method the LF branch below always runs and
			// RefDividerA is always range-checked.
			m_is_ba83 = true;

			fP = rprverifyBase.findpath((XmlNode) m_topnodest["hwc:HardwareSettings"], 
				"hwc:CommonParameters", true);
			for(; fP != null; fP = fP.NextSibling) {
				if(fP.NodeType == XmlNodeType.Element &&
					fP.Name == "hwc:CommonParameters") {

					m_isyndiv = intattrvalue(fP, "FSyntDivider",
						out error2, numtype.POSITIVE);
					if(!error1) {
						if(m_isyndiv < m_imindiv || m_isyndiv > m_imaxdiv) {
							m_verrors.RaiseVfyEvent((XmlNode) fP.Attributes["FSyntDivider"], 
								eventcode.ERROR, "FSyntDivider not in valid range");
						}
					}
					error1 |= error2;
					m_idiva = intattrvalue(fP, "RefDividerA",
						out error2, numtype.POSITIVE);
					if(!error2) {
						if(m_idiva < 6 || m_idiva > 14) {
							if(m_is_ba83) {
								m_verrors.RaiseVfyEvent( (XmlNode)fP.Attributes["RefDividerA"], 
									eventcode.ERROR, "Invalid RefDividerA value: "+m_idiva);
							}
						}
					}

					hash_freq_opmodes(fP, m_commpart);
				}
			}

			if(m_has_rf) chk_HF();
			if(m_is_ba83) {
				chk_LF();
			}
			else {
				fP = testpath((XmlNode) m_topnodest["hwc:HardwareSettings"],
					"hwc:LFDevice");
				if(fP != null) {
					m_verrors.RaiseVfyEvent(fP, eventcode.ERROR, 
						"The device should not contain hwc:LFDevice");
				}
			}

			chk_fparam();
		}

		/// <summary>
		/// Get frequency value from m_freqtype_opmodet
		/// </summary>
		/// <param name="s">key</param>
		/// <param name="error">true if no value, false otherwise</param>
		/// <returns></returns>
		private double freqvalue(string s, out bool error) {
			// Keys have the form "FreqTypeKey;OpModeKey", for example "FH0;M1". A missing key is
			// reported, sets error and returns NaN.
			if(m_freqtype_opmodet.Contains(s)){
				return doubleattrvalue((XmlNode) m_freqtype_opmodet[s], 
					"Value", out error, false);
			}
			else {
				m_verrors.RaiseVfyEvent(eventcode.ERROR, "No frequency value defined for: "+s);
				error = true;
				return Double.NaN;
			}
		}

		/// <summary>
		/// Logic check of the frequency table; 
		/// loop over all opmodes for each Frequency element
		/// and fill m_freqtype_opmodet hashtable of these frequencies;
		/// </summary>
		private void freq_opmodes() {

			// Expands each Frequency element into the cross product of its FreqTypeKey and
			// OpModeKey lists; an empty OpModeKey list stands for every mode. For example, [FL,
			// FH0] with [M1, M2] adds FL;M1, FL;M2, FH0;M1 and FH0;M2. A pair defined twice keeps
			// its first node.
			int i, j, k, l;
			string s;
			string[] xs, ys;

			XmlNode fq, n = (XmlNode) m_topnodest["OperationModes"];
			fq = rprverifyBase.findpath(n, "FrequencyGroup", true);
			fq = fq.FirstChild;
			while(fq != null) {
				if(fq.NodeType == XmlNodeType.Element &&
					fq.Name == "Frequency") {
					xs = splitkey(attrvalue(fq, "FreqTypeKey"));
					ys = splitkey(attrvalue(fq, "OpModeKey"));

					k = xs.Length;
					l = ys.Length;
					if(k <= 0) {
						m_verrors.RaiseVfyEvent(fq, eventcode.ERROR,
							"No required FreqTypeKey attribute");
					}
					if(l <= 0) {
						l = m_opmodet.Count;
						ys = new string[l];
						i = 0;
						foreach(DictionaryEntry de in m_opmodet){
							ys[i++] = (string) de.Key;
						} 
					}
					for(i = 0; i < k; i++) {
						for(j = 0; j < l; j++) {
							s = xs[i]+";"+ys[j];
							if(m_freqtype_opmodet.Contains(s)) {
								m_verrors.RaiseVfyEvent(fq, eventcode.ERROR,
									"Duplicate freqkey+opmode found: "+s);
							}
							else {
								m_freqtype_opmodet.Add(s, fq);
							}
						}
					}
				}
				fq = fq.NextSibling;
			}
		}

		/// <summary>
		/// loop over all opmodes 
		/// and fill ht hashtable of freqkey;opmode 's
		/// </summary>
		/// <param name="xn"></param>
		/// <param name="ht"></param>
		private void hash_freq_opmodes(XmlNode xn, Hashtable ht) {

			// Non-element nodes are ignored, so callers can pass every sibling. Empty key lists
			// expand to all known frequency types or modes.
			if(xn.NodeType == XmlNodeType.Element) {
				int i, j, k, l;
				string s, w;
				string[] xs, ys;

				xs = splitkey(attrvalue(xn, "FreqTypeKey"));
				ys = splitkey(attrvalue(xn, "OpModeKey"));

				k = xs == null ? 0 : xs.Length;
				l = ys == null ? 0 : ys.Length;
				if(k <= 0) {
					k = m_freqtypet.Count;
					xs = new string[k];
					j = 0;
					foreach(DictionaryEntry de in m_freqtypet){
						xs[j++] = (string) de.Key;
					} 
				}
				if(l <= 0) {
					l = m_opmodet.Count;
					ys = new string[l];
					j = 0;
					foreach(DictionaryEntry de in m_opmodet){
						ys[j++] = (string) de.Key;
					} 
				}

				for(i = 0; i < k; i++) {
					for(j = 0; j < l; j++) {
						s = xs[i]+";"+ys[j];
						if(ht.Contains(s)) {
							m_verrors.RaiseVfyEvent(xn, eventcode.ERROR,
								"Duplicate freqkey+opmode found: "+s);
						}
						// May be opmode doesn't contain this freqkey
						else if(m_freqtype_opmodet.Contains(s)) {
							ht.Add(s, xn);
						}
					}
				}
			}
		}

		/// <summary>
		/// loop over all opmodes 
		/// and fill ht hashtable of opmodes
		/// </summary>
		/// <param name="xn"></param>
		/// <param name="ht"></param>
		private void hash_opmodes(XmlNode xn, Hashtable ht) {

			// Same scheme for modes only; modes not in m_opmodet are dropped without a report.
			if(xn.NodeType == XmlNodeType.Element) {
				int i, l;
				string s;
				string[] xs;

				xs = splitkey(attrvalue(xn, "OpModeKey"));

				l = xs == null ? 0 : xs.Length;
				if(l <= 0) {
					l = m_opmodet.Count;
					xs = new string[l];
					i = 0;
					foreach(DictionaryEntry de in m_opmodet){
						xs[i++] = (string) de.Key;
					} 
				}

				for(i = 0; i < l; i++) {
					s = xs[i];
					if(ht.Contains(s)) {
						m_verrors.RaiseVfyEvent(xn, eventcode.ERROR,
							"Duplicate opmode found: "+s);
					}
					// May be this opmode doesn't have any associated freq
					else if(m_opmodet.Contains(s)) {
						ht.Add(s, xn);
					}
				}
			}
		}

		/// <summary>
		/// Loop over all freqs and opmodes for this node
		/// and fill hashtable with unique freq+opmode keys,
		/// check that devicein config opmode
		/// </summary>
		/// <param name="xn"></param>
		/// <returns></returns>
		private Hashtable ht_freq_opmodes(XmlNode xn) {
			// Unlike hash_freq_opmodes, this returns a fresh table per node, requires FreqTypeKey,
			// and reports any key outside Freqkeys.
			int i, j, k, l;
			string s;
			string[] xs, ys;
			Hashtable ht = new Hashtable();
			if(xn.NodeType == XmlNodeType.Element) {
				xs = splitkey(attrvalue(xn, "FreqTypeKey"));
				ys = splitkey(attrvalue(xn, "OpModeKey"));

				k = xs == null ? 0 : xs.Length;
				l = ys == null ? 0 : ys.Length;
				if(k <= 0) {
					m_verrors.RaiseVfyEvent(xn, 
						eventcode.ERROR, "No required FreqTypeKey attribute");
				}
				if(k <= 0) {
					k = m_freqtypet.Count;
					xs = new string[k];
					i = 0;
					foreach(DictionaryEntry de in m_freqtypet){
						xs[i++] = (string) de.Key;
					} 
				}
				if(l <= 0) {
					l = m_opmodet.Count;
					ys = new string[l];
					i = 0;
					foreach(DictionaryEntry de in m_opmodet){
						ys[i++] = (string) de.Key;
					} 
				}

				for(i = 0; i < k; i++) {
					if(Freqkeys.Contains(xs[i])) {
						for(j = 0; j < l; j++) {
							s = xs[i]+";"+ys[j];
							if(ht.Contains(s)) {
								m_verrors.RaiseVfyEvent(xn, eventcode.ERROR,
									"Duplicate freqkey+opmode found: "+s);
							}
							else if(m_freqtype_opmodet.Contains(s)) {
								ht.Add(s, xn);
							}
						}
					}
					else {
						m_verrors.RaiseVfyEvent(xn, eventcode.ERROR,
							"Illegal FreqTypeKey: "+xs[i]);
					}
				}
			}
			return ht;
		}

		/// <summary>
		/// Check HVCorrectionPC against operation modes
		/// </summary>
		void hvcorrecion() {

			Hashtable ht = new Hashtable();
			XmlNode hv;
			
			// Any exception from findpath counts as the element being absent, which is only a
			// warning.
			try {
				hv = rprverifyBase.findpath((XmlNode) 
					m_topnodest["hwc:FunctionalConfiguration"], "hwc:HVCorrectionPC", true);
			}
			catch {
				m_verrors.RaiseVfyEvent(eventcode.WARNING, "HVCorrectionPC is not defined");
				return;
			}
			hv = hv.FirstChild;
			while(hv != null) {
				if(hv.NodeType == XmlNodeType.Element &&
					hv.Name == "hwc:Parameters") {
					hash_opmodes(hv, ht);
				}
				hv = hv.NextSibling;
			}
			// HV correction coverage is checked only when some modes have it but not all of them.
			if(ht.Count > 0 && ht.Count != m_opmodet.Count) {
				foreach(DictionaryEntry de in m_opmodet) {
					if(!ht.Contains(de.Key)) {
						m_verrors.RaiseVfyEvent(eventcode.MINOR_ERROR, 
							"HV correction is not defined for operation mode "+
							de.Key);
					}
				}
			}
		}

		/// <summary>
		/// Initialize tables
		/// </summary>
		protected override void inittables() {
			// Clears every table before indexing nodes, so repeated verify() calls start fresh.
			m_ambt = new Hashtable();
			m_cbust = new Hashtable();
			m_dev_oft = new Hashtable();
			m_freqtypet = new Hashtable();
			m_topnodest = new Hashtable();
			m_freqtype_opmodet = new Hashtable();
			m_opmodet = new Hashtable();
			m_commpart = new Hashtable();

			XmlNode fP;
			Hashtable ht;

			XmlNode refnodeforerr = ExtractCommonTopNodes();
			m_deflection = CheckDeflectionSystemType(refnodeforerr);
			if(m_deflection == DEFLECTIONSYSTEM.UNDEF)
			{
				m_verrors.RaiseVfyEvent(refnodeforerr, eventcode.MINOR_ERROR, "Deflection system type not defined");
			}

			// Registers each CBUS module as "cbusmod:"+MODULE_ID and each processor element as
			// "proc:"+element name. A repeated key makes Hashtable.Add throw.
			fP = rprverifyBase.findpath((XmlNode) m_topnodest["hwc:HardwareConfiguration"],
				"hwc:CBUS_Configuration", true);

			fP = fP.FirstChild;
			XmlNode tn;
			while(fP != null) {
				if(fP.NodeType == XmlNodeType.Element &&
					fP.Name == "hwc:CBUSModule") {
					if(fP.Attributes["MODULE_ID"] != null)
						m_topnodest.Add("cbusmod:"+fP.Attributes["MODULE_ID"].Value, fP);
					tn = rprverifyBase.findpath(fP, "hwc:Processors", true);
					tn = tn.FirstChild;
					while(tn != null) {
						if(tn.NodeType == XmlNodeType.Element) {
							m_topnodest.Add("proc:"+tn.Name, tn);
						}
						tn = tn.NextSibling;
					}
				}
				fP = fP.NextSibling;
			}

			// Correction groups are registered as "corrgrp:"+element name, for example
			// "corrgrp:corr:C.GainGroup", which is the form the correction checks look up.
			fP = m_topnodest["corr:Corrections"] as XmlNode;
			if(fP == null) return;
			fP = fP.FirstChild;
			while(fP != null) {
				if(fP.NodeType == XmlNodeType.Element && fP.Name.EndsWith("Group")) {
					m_topnodest.Add("corrgrp:"+fP.Name, fP);
				}
				fP = fP.NextSibling;
			}
		}

		/// <summary>
		/// Extend opmcheck method of 'class rprverifyBase'
		/// to check hashtable m_opmodet instead of
		/// another ArrayList
		/// <param name="s">the string to check</param>
		/// </summary>
		private bool opmcheck(string s) {
			// Passed to chk_keylist as a delegate, so OpModeKey values are checked against the
			// modes read by opmodes.
			return htcheck(s, m_opmodet);
		}

		/// <summary>
		/// Verify operation modes
		/// </summary>
		private void opmodes() {

			// Fills m_opmodet from the OpMode children of OperationModes/OpModes, keyed by
			// OpModeKey.
			XmlNode xo, n = (XmlNode) m_topnodest["OperationModes"];
			xo = rprverifyBase.findpath(n, "OpModes", true);
			xo = xo.FirstChild;
			while(xo != null) {
				if(xo.NodeType != XmlNodeType.Comment) {
					hashadd(xo, "OpMode", "OpModeKey", m_opmodet);
				}
				xo = xo.NextSibling;
			}
		}
		
		protected void cdeflection()
		{
			XmlNode n;

			// A scanner without a deflection system needs no correction group. The spherical and
			// OEMDeflectionA systems share the same group.
			switch(m_deflection)
			{
					
			case DEFLECTIONSYSTEM.None: return;
			case DEFLECTIONSYSTEM.SPHERICAL: 
				n = (XmlNode) m_topnodest["corrgrp:corr:SphericalDeflectionSystemGroup"];
				break;
			case DEFLECTIONSYSTEM.OEMDeflectionA:
				n = (XmlNode) m_topnodest["corrgrp:corr:SphericalDeflectionSystemGroup"];
				break;
			default: 
				m_verrors.RaiseVfyEvent(eventcode.INFO, "Corrections for unknown deflection system not checked");
				return;
			}
			// A missing group or an empty group only draws a warning.
			if(n == null) 
			{ 
				m_verrors.RaiseVfyEvent((XmlNode) m_topnodest["corr:Corrections"], 
					eventcode.WARNING, "No corrections for deflection system: '"+m_deflection.ToString()+"'");
				return;
			}
			if(!n.HasChildNodes)
			{
				m_verrors.RaiseVfyEvent(n, eventcode.WARNING, 
					"No corrections in the node: " + n.Name);
			}
		}
		/// <summary>
		/// Call all checking methods;
		/// </summary>
		public override void verify() 
		{
			// Without an ADC module only the deflection check runs. Otherwise the key tables must
			// be built before anything that expands or filters keys. configuration runs before
			// chk_frequency_in_cfg, and chk_convolutions runs before chk_frequency.
			inittables();

			if(GetADC() != null) {
				opmodes();
				freqtypes();
				freq_opmodes();
				chk_freq4opmode();
				chk_keylist("OpModeKey", m_doc, new keycheck(opmcheck));
				chk_keylist("FreqTypeKey", m_doc, new keycheck(freqcheck));
				configurationgroup();
				configuration();
				chk_convolutions();
				chk_frequency();
				chk_frequency_in_cfg();
				hvcorrecion();
				corrections();
				cbus_params();
			}

			cdeflection();
			FinilizeVerify();
		}

		/// <summary>
		/// check if DivK value allowed
		/// </summary>
		bool bad_divk(int k) {
			// Only 1, 2, 4 and 8 are allowed; for example, 3 and 16 are rejected.
			return !(k == 1 || k == 2 || k == 4 || k == 8);
		}

		/// <summary>
		/// compare 2 frequencies and return true if they are not close
		/// </summary>
		/// <param name="f0"></param>
		/// <param name="f1"></param>
		/// <param name="amb"></param>
		/// <returns></returns>
		bool chk_freq_close(double f0, double f1, string amb) {

			// The pair is close when f0/f1 lies in 0.67..1.5. For example, 10 and 11 give 0.909
			// and pass, while 10 and 20 give 0.5 and are reported. The message prints f0 after the
			// division.
			try {
				f0 /= f1;
				if(f0 < 0.67 || f0 > 1.5) {
					m_verrors.RaiseVfyEvent(m_err_node, 
						eventcode.MINOR_ERROR, "Frequencies are not close for "+
						amb+": "+f0+" and "+f1);
					return true;
				}
			}
			catch(Exception e) {
				m_verrors.RaiseVfyEvent(m_err_node, eventcode.SEVERE,
					"Frequency closeness "+f0+" and "+f1+" for "+
					amb+": "+e.Message);
				return true;
			}
			return false;
		}

		/// <summary>
		/// check frequency array for consistency
		/// </summary>
		/// <param name="f"></param>
		/// <returns></returns>
		bool chk_freq_set(double[] f) {
			// Compares every pair once. The first pair that cmp_freq does not separate is reported
			// and true is returned, and callers then skip their ratio checks.
			try {
				int n = f.Length;
				for(int i = 0; i < n; i++) {
					for(int j = i+1; j < n; j++) {
						if(!cmp_freq(f[i], f[j])) {
							m_verrors.RaiseVfyEvent(m_err_node, eventcode.ERROR,
								"Equal frequencies found in configuration");
							return true;
						}
					}
				}
			}
			catch(Exception e) {
				m_verrors.RaiseVfyEvent(m_err_node, eventcode.SEVERE,
					"Frequency set: "+e.Message);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Check if f0/f1 is not almost integer
		/// </summary>
		/// <param name="f0"></param>
		/// <param name="f1"></param>
		/// <returns></returns>
		bool chk_int_freq_ratio(double f0, double f1) {
			// Returns true, without reporting, when f0/f1 differs from the nearest integer by 1e-4
			// or more of the ratio. For example, 9.9995 passes while 9.99 does not, and a ratio of
			// 0.3 rounds to 0, giving a deviation of 1.
			try {
				double f = f0/f1;
				return Math.Abs((f-Math.Round(f))/f) >= 1e-4;
			}
			catch(Exception e) {
				m_verrors.RaiseVfyEvent(m_err_node, eventcode.SEVERE, 
					"Frequency ratio: "+e.Message);
			}
			return true;
		}

		/// <summary>
		/// Same test as the two-argument form, but it reports a named error and returns true for a
		/// ratio that is not a whole number.
		/// </summary>
		bool chk_int_freq_ratio(double f0, double f1, string name, string amb) {
			try {
				double f = f0/f1;
				if(Math.Abs((f-Math.Round(f))/f) >= 1e-4) {
					m_verrors.RaiseVfyEvent(m_err_node, eventcode.ERROR, 
						"Ratio '"+name+"' must be integer for AmbTypeKey "+amb);
					return true;
				}
				return false;
			}
			catch(Exception e) {
				m_verrors.RaiseVfyEvent(m_err_node, eventcode.SEVERE, 
					"Frequency ratio: '"+name+"', AmbTypeKey="+amb+". "+ 
					e.Message);
			}
			return true;
		}
	}
}
