/*
 * Checks an XML device description for consistency and reports each problem through m_verrors with
 * a severity code. verify() first registers the document's top nodes and builds lookup tables of
 * operation modes, frequency type keys and their "freq;opmode" combinations. Configurations,
 * convolution devices, synthesizer and frequency formulas, correction groups, HV correction and
 * CBUS parameters are then checked against those tables. The tables are shared instance state
 * filled in a fixed order, so later checks depend on earlier ones. Most checks keep going after an
 * error so that one run can report many problems.
 */
using System;
using System.Collections;
using System.Xml;
using melvania.lib;
using norlania.lib.math;
using DEFLECTIONSYSTEM = melvania.lib.RelPRV.DEFLECTIONSYSTEM;

namespace zendenix.verify {
/// <summary>
/// Verifier built on rprverifyDeflection; its hashtables are keyed either by an operation-mode key
/// or by a composite "freqkey;opmodekey" string, and each maps to the XML element that defined that
/// key.
/// </summary>
public class rprverify : rprverifyDeflection {

    /// <summary>
    /// Only hands the document and the event handler to the base; all tables are (re)built by
    /// inittables when verify runs.
    /// </summary>
    public rprverify(XmlDocument xd, vfyerror.VfyEventHandler veh) : base(xd, veh) {
    }

    /// <summary>
    /// The same sixteen ambiguity type keys that the switch in chk_cfg accepts.
    /// </summary>
    static string[] Abmtypes =
            { "1xL", "1xH", "1xH1", "1xLH", "1xLH1", "1xL2H", "1xLHH", "2xH", "2x1",
              "2xLH", "2xLH1", "LH+H", "LH+H_Oct", "LH+H1_Oct", "3xH", "3x1" };

    /// <summary>
    /// The five frequency type keys accepted anywhere; any other FreqTypeKey is reported as
    /// illegal.
    /// </summary>
    static string[] Fks = { "FL", "FL1", "FL2", "FH0", "FH1" };

    /// <summary>
    /// ArrayList wrapper so that freqtypes and ht_freq_opmodes can test membership with Contains.
    /// </summary>
    static ArrayList Freqkeys = new ArrayList(Fks);

    /// <summary>
    /// ResolveAmbiguityGroup is optional: when present it draws a warning, yet each non-comment
    /// child is still registered in m_ambt by its AmbTypeKey.
    /// </summary>
    private void ambtypes() {
        XmlNode xn = testpath((XmlNode)m_topnodest["OperationModes"],
                              "ResolveAmbiguityGroup");
        if (xn != null) {
            m_verrors.RaiseVfyEvent(xn, eventcode.WARNING, "Obsolete element ResolveAmbiguityGroup; can be removed");
            for (xn=xn.FirstChild; xn!=null; xn=xn.NextSibling) {
                if (xn.NodeType != XmlNodeType.Comment)
                    hashadd(xn, "ResolveAmbiguity", "AmbTypeKey", m_ambt);
            }
        }
    }

    /// <summary>
    /// Each child of the amplitude correction group whose first child is a text node has that text
    /// validated as a list of doubles; children without text content are passed over.
    /// </summary>
    private void campcorr() {
        XmlNode xn = (XmlNode)m_topnodest["corrgrp:corr:AmpCorrectionGroup"];
        if (xn == null) return;
        for (xn=xn.FirstChild; xn!=null; xn=xn.NextSibling) {
            XmlNode xc = xn.FirstChild;
            if (xc != null && xc.NodeType == XmlNodeType.Text)
                chk_doublelist(xc);
        }
    }

    /// <summary>
    /// Gathers CBUS parameters into m_cbust (Name -&gt; table of opmode -&gt; element), then checks
    /// opmode coverage, the existence of a definition and the value width. Example: a definition
    /// with Bits=4 allows at most 15, so Value=16 for any opmode is an error.
    /// </summary>
    private void cbus_params() {
        XmlNode xn = findpath((XmlNode)m_topnodest["hwc:HardwareSettings"], "hwc:CBUS_Settings", true);
        for (xn=xn.FirstChild; xn!=null; xn=xn.NextSibling) {
            if (xn.NodeType==XmlNodeType.Element && xn.Name=="hwc:CBUSParameter") {
                string name = attrvalue(xn, "Name");
                if (name!="") {
                    // Elements that share a Name share one opmode table, so hash_opmodes reports
                    // an opmode given twice across those elements as a duplicate.
                    if (! m_cbust.Contains(name)) {
                        m_cbust.Add(name, new Hashtable());
                    }
                    Hashtable ht = (Hashtable)m_cbust[name];
                    hash_opmodes(xn, ht);
                }
                else {
                    m_verrors.RaiseVfyEvent(xn, eventcode.MINOR_ERROR, "Empty 'Name' for hwc:CBUSParameter");
                }
            }
        }
        // Name -> largest value that fits the declared number of bits, gathered from all processor
        // nodes.
        Hashtable allParams = GetBitsHashtable();
        foreach (DictionaryEntry cbusPar in m_cbust)
        {
            Hashtable ht = (Hashtable)cbusPar.Value;
            // hash_opmodes only stores keys known in m_opmodet and never stores one twice, so a
            // count equal to m_opmodet.Count means full coverage. A parameter defined for no
            // opmode at all (count 0) is not reported here.
            if (ht.Count > 0 && ht.Count != m_opmodet.Count)
            {
                foreach (DictionaryEntry om in m_opmodet)
                {
                    if (!ht.Contains(om.Key))
                    {
                        m_verrors.RaiseVfyEvent(eventcode.MINOR_ERROR, "CBUSParameter " + cbusPar.Key + " is not defined for operation mode " + (string)om.Key);
                    }
                }
            }
            if (!allParams.Contains(cbusPar.Key))
            {
                m_verrors.RaiseVfyEvent(eventcode.ERROR, "CBUSParameter " + cbusPar.Key + " is not defined in CBUSParameterDefinition");
            }
            else
            {
                int maxBitValue = (int)allParams[cbusPar.Key];
                foreach (DictionaryEntry xnh in ht)
                {
                    // int.Parse throws on a Value attribute that is not an integer, which stops
                    // this method.
                    int value = int.Parse(attrvalue((XmlNode)xnh.Value, "Value"));
                    if (value > maxBitValue)
                    {
                        m_verrors.RaiseVfyEvent((XmlNode)xnh.Value, eventcode.ERROR, "CBUSParameter " + cbusPar.Key + " = " + value + " for operation mode " + xnh.Key + " is greater then " + maxBitValue);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks only top nodes registered under the "proc:" prefix by inittables. The first definition
    /// of a Name wins, and later ones with the same Name are ignored. Example: Bits=8 gives 2^8-1 =
    /// 255.
    /// </summary>
    private Hashtable GetBitsHashtable()
    {
        Hashtable result = new Hashtable();
        foreach (DictionaryEntry item in m_topnodest)
        {
            if (item.Key.ToString().StartsWith("proc:"))
            {
                XmlNode node = (XmlNode)item.Value;
                for (XmlNode xn = node.FirstChild; xn != null; xn = xn.NextSibling)
                {
                    if (xn.NodeType == XmlNodeType.Element
                        && xn.Name == "hwc:CBUSParameterDefinition")
                    {
                        string name = attrvalue(xn, "Name");
                        string bitsS = attrvalue(xn, "Bits");
                        if (!result.ContainsKey(name))
                        {
                            int bits = int.Parse(bitsS);
                            // Math.Pow returns a double, so the result is cast to int before
                            // subtracting 1.
                            int maxValue = ((int)(Math.Pow(2, bits))) - 1;
                            result.Add(name, maxValue);
                        }
                    } 
                }
            }
        }
        return result;
    }

    /// <summary>
    /// hash_freq_opmodes registers each child's freq;opmode combinations in a local table only to
    /// report duplicates between children; the table is not kept.
    /// </summary>
    private void cdistampl() {
        Hashtable hfreqops = new Hashtable();
        XmlNode dam = (XmlNode)m_topnodest["corrgrp:corr:C.DistAmplGroup"];
        if (dam == null) return;
        for (dam=dam.FirstChild; dam!=null; dam = dam.NextSibling) {
            hash_freq_opmodes(dam, hfreqops);
            // The first child of a correction element, when it is text, carries the correction
            // values.
            XmlNode xn = dam.FirstChild;
            if (xn != null && xn.NodeType == XmlNodeType.Text)
                chk_doublelist(xn);    // corrections data
        }
    }

    /// <summary>
    /// Same traversal as cdistampl, plus range checks on the start and step attributes.
    /// </summary>
    private void cdistdist() {
        Hashtable hfreqops = new Hashtable();
        XmlNode dam = (XmlNode)m_topnodest["corrgrp:corr:C.DistDistGroup"];
        if (dam == null) return;
        for (dam=dam.FirstChild; dam!=null; dam = dam.NextSibling) {
            hash_freq_opmodes(dam, hfreqops);
            bool err;
            int val = intattrvalue(dam, "DCorrStart", out err);
            // The out flag tells whether the attribute could be read; the range is checked only
            // when it could. DCorrStart may be 0 but not negative.
            if (! err && val<0) {
                m_verrors.RaiseVfyEvent(dam, eventcode.MINOR_ERROR, "Invalid DCorrStart value");
            }
            val = intattrvalue(dam, "DCorrStep", out err, numtype.POSITIVE);
            // DCorrStep must be strictly positive: 0 or less is reported.
            if (! err && val<=0) {
                m_verrors.RaiseVfyEvent(dam, eventcode.MINOR_ERROR, "Invalid DCorrStep value");
            }
            XmlNode xn = dam.FirstChild;
            if (xn != null && xn.NodeType == XmlNodeType.Text)
                chk_doublelist(xn);    // corrections data
        }
    }

    /// <summary>
    /// Validates one Configuration element: the pass count, the number of opmodes in OpModeKey, and
    /// the AmbTypeKey together with the frequency keys and frequency ratios that this ambiguity
    /// type needs.
    /// </summary>
    private void chk_cfg(XmlNode xn) {
        Hashtable cbuscfg = new Hashtable(m_opmodet, 1.0F);
        // Check 'Passes' attribute
        bool err;
        // Passes must be a positive integer of at most 3.
        int passes = intattrvalue(xn, "Passes", out err, numtype.POSITIVE);
        if (err || passes>3) {
            m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Invalid value: Passes="+passes);
        }
        string opkey = attrvalue(xn, "OpModeKey");
        string[] opmodes = splitkey(opkey);
        // Each pass uses one opmode, so OpModeKey must list exactly Passes keys; for example,
        // Passes=2 needs two opmodes.
        if (passes>0 && opmodes.Length != passes) {
            m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "'Passes' value does not match OpModeKey");
        }
        string amb = attrvalue(xn, "AmbTypeKey");
	char chr = amb[0];
        // The leading digit of AmbTypeKey gives the expected number of passes, and a key without a
        // leading digit counts as 2. Examples: "3x1" -> 3, "1xLH" -> 1, "LH+H" -> 2.
        int ambpasses = Char.IsDigit(chr) ? ((int)chr - (int)'0') : 2;
        if (passes != ambpasses) {
            m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "'Passes' value does not match AmbTypeKey");
        }
        // Stored so that chk_freq_amb_keys, chk_freq_set, chk_freq_close and chk_int_freq_ratio
        // report against this configuration node.
        m_err_node = xn;
        bool ee, eee, ffff;
        switch (amb) {
	  case "1xL":
            // The pattern arrays tell which of FL, FH0 and FH1 must exist for the opmode and which
            // must not.
            chk_freq_amb_keys(amb, opmodes[0], f_lnn);
            return;
	  case "1xH":
            chk_freq_amb_keys(amb, opmodes[0], f_n0n);
            return;
	  case "1xH1":
            chk_freq_amb_keys(amb, opmodes[0], f_nn1);
            return;
	  case "1xLH":
            chk_freq_amb_keys(amb, opmodes[0], f_l0n);
            // Single pass with low and high frequency: FH0/FL must be an integer. Example: FL=10,
            // FH0=150 gives 15 (accepted); FH0=155 gives 15.5 (error).
            double fL = freqvalue("FL;"+opmodes[0], out err), fH0 = freqvalue("FH0;"+opmodes[0], out ee);
            if (!err && !ee
              && !cmp_freq(fL, fH0)) {
                chk_int_freq_ratio(fH0, fL, "FH0/FL", amb);
            }
            return;
	  case "1xLH1":
            chk_freq_amb_keys(amb, opmodes[0], f_ln1);
            fL = freqvalue("FL;"+opmodes[0], out err);
            double fH1 = freqvalue("FH1;"+opmodes[0], out ee);
            if (!err && !ee
              && !cmp_freq(fL, fH1)) {
                chk_int_freq_ratio(fH1, fL, "FH1/FL", amb);
            }
            return;
	  case "1xL2H":
            chk_freq_amb_keys(amb, opmodes[0], f_l01);
            // All three frequencies must be distinct, FH0 and FH1 must be close, and the spacing d
            // = FH1-FH0 must divide FH0 and be a multiple of FL. Example: FL=1, FH0=100, FH1=110:
            // 100/110 is about 0.91 (close enough), d=10, 100/10=10 and 10/1=10, both integers.
            double f_L = freqvalue("FL;"+opmodes[0], out err),
                   fH_0 = freqvalue("FH0;"+opmodes[0], out ee),
                   fH_1 = freqvalue("FH1;"+opmodes[0], out eee);
            if (!err && !ee && !eee
              && !chk_freq_set(new double[]{ f_L, fH_0, fH_1 })) {
                chk_freq_close(fH_0, fH_1, amb);
                // From here on fH_1 holds the difference FH1-FH0, not FH1 itself.
                fH_1 -= fH_0;
                chk_int_freq_ratio(fH_0, fH_1, "FH0/(FH1-FH0)", amb);
                chk_int_freq_ratio(fH_1, f_L, "(FH1-FH0)/FL", amb);
            }
            return;
	  case "1xLHH":
            chk_freq_amb_keys(amb, opmodes[0], f_l01);
            f_L = freqvalue("FL;"+opmodes[0], out err);
            fH_0 = freqvalue("FH0;"+opmodes[0], out ee);
            fH_1 = freqvalue("FH1;"+opmodes[0], out eee);
            if (!err && !ee && !eee
              && !chk_freq_set(new double[]{ f_L, fH_0, fH_1 })) {
                // Cascade of integer ratios: FH1 must be an integer multiple of FH0 and FH0 of FL.
                // Example: FL=10, FH0=100, FH1=1000.
                chk_int_freq_ratio(fH_1, fH_0, "FH1/FH0", amb);
                chk_int_freq_ratio(fH_0, f_L, "FH0/FL", amb);
            }
            return;
	  // Two passes with FH0 only. The prefixes "0." and "1." in the ratio names mean the first and
	  // second opmode of OpModeKey. Example: 0.FH0=100, 1.FH0=110: 100/(110-100)=10 is accepted.
	  case "2x1":
	  case "2xH":
            chk_freq_amb_keys(amb, opmodes[0], f_n0n);
            chk_freq_amb_keys(amb, opmodes[1], f_n0n);
            fH0 = freqvalue("FH0;"+opmodes[0], out err);
            double f1H0 = freqvalue("FH0;"+opmodes[1], out ee);
            if (! err && ! ee
                && !cmp_freq(fH0, f1H0)) {
                chk_int_freq_ratio(fH0, f1H0-fH0, "0.FH0/(1.FH0-0.FH0)", amb);
            }
            return;
	  case "2xLH":
            chk_freq_amb_keys(amb, opmodes[0], f_l0n);
            chk_freq_amb_keys(amb, opmodes[1], f_l0n);
            fL = freqvalue("FL;"+opmodes[0], out err);
            fH0 = freqvalue("FH0;"+opmodes[0], out ee);
            double f1L = freqvalue("FL;"+opmodes[1], out eee);
            double f1H = freqvalue("FH0;"+opmodes[1], out ffff);
            // The ratios are checked only when all four values were read and chk_freq_set found no
            // equal pair.
            if (! err && ! ee && ! eee && ! ffff) {
                if (!chk_freq_set(new double[]{ fL, fH0, f1L, f1H })) {
                    // Example: 0.FL=10, 1.FL=5, 0.FH0=1000, 1.FH0=900: 1000/100=10, 100/10=10 and
                    // 10/5=2 all pass.
                    chk_int_freq_ratio(fH0, fH0-f1H, "0.FH0/(0.FH0-1.FH0)", amb);
                    chk_int_freq_ratio(fH0-f1H, fL, "(0.FH0-1.FH0)/0.FL", amb);
                    chk_int_freq_ratio(fL, f1L, "0.FL/1.FL", amb);
                }
            }
            return;
	  case "2xLH1":
            chk_freq_amb_keys(amb, opmodes[0], f_ln1);
            chk_freq_amb_keys(amb, opmodes[1], f_ln1);
            fL = freqvalue("FL;"+opmodes[0], out err);
            fH1 = freqvalue("FH1;"+opmodes[0], out ee);
            f1L = freqvalue("FL;"+opmodes[1], out eee);
            double f1H1 = freqvalue("FH1;"+opmodes[1], out ffff);
            if (! err && ! ee && ! eee && ! ffff) {
                if (!chk_freq_set(new double[]{ fL, fH1, f1L, f1H1 })) {
                    // Same three ratios as 2xLH, with FH1 taking the place of FH0 in both passes.
                    chk_int_freq_ratio(fH1, fH1-f1H1, "0.FH1/(0.FH1-1.FH1)", amb);
                    chk_int_freq_ratio(fH1-f1H1, fL, "(0.FH1-1.FH1)/0.FL", amb);
                    chk_int_freq_ratio(fL, f1L, "0.FL/1.FL", amb);
                }
            }
            return;
	  case "LH+H":
            chk_freq_amb_keys(amb, opmodes[0], f_l0n);
            chk_freq_amb_keys(amb, opmodes[1], f_n0n);
            fL = freqvalue("FL;"+opmodes[0], out err);
            fH0 = freqvalue("FH0;"+opmodes[0], out ee);
            f1H0 = freqvalue("FH0;"+opmodes[1], out eee);
            if (! err && ! ee && ! eee) {
                if (!chk_freq_set(new double[]{ fL, fH0, f1H0 })) {
                    // The two FH0 values come from different passes and must be close before their
                    // difference is used as the spacing.
                    chk_freq_close(fH0, f1H0, amb);
                    chk_int_freq_ratio(fH0, fH0-f1H0, "0.FH0/(0.FH0-1.FH0)", amb);
                    chk_int_freq_ratio(fH0-f1H0, fL, "(0.FH0-1.FH0)/0.FL", amb);
                }
            }
            return;
	  case "LH+H_Oct":
            chk_freq_amb_keys(amb, opmodes[0], f_l0n);
            chk_freq_amb_keys(amb, opmodes[1], f_n0n);
            fL = freqvalue("FL;"+opmodes[0], out err);
            fH0 = freqvalue("FH0;"+opmodes[0], out ee);
            f1H0 = freqvalue("FH0;"+opmodes[1], out eee);
            if (! err && ! ee && ! eee) {
                if (!chk_freq_set(new double[]{ fL, fH0, f1H0 })) {
                    // No difference is used in this case: the second pass's FH0 must be an integer
                    // multiple of the first pass's FH0, which in turn must be a multiple of FL.
                    chk_int_freq_ratio(f1H0, fH0, "1.FH0/0.FH0", amb);
                    chk_int_freq_ratio(fH0, fL, "0.FH0/0.FL", amb);
                }
            }
            return;
	  case "LH+H1_Oct":
            chk_freq_amb_keys(amb, opmodes[0], f_l0n);
            chk_freq_amb_keys(amb, opmodes[1], f_nn1);
            fL = freqvalue("FL;"+opmodes[0], out err);
            fH0 = freqvalue("FH0;"+opmodes[0], out ee);
            f1H1 = freqvalue("FH1;"+opmodes[1], out eee);
            if (! err && ! ee && ! eee) {
                if (!chk_freq_set(new double[]{ fL, fH0, f1H1 })) {
                    // Like LH+H_Oct, but the second pass supplies FH1 instead of FH0.
                    chk_int_freq_ratio(f1H1, fH0, "1.FH1/0.FH0", amb);
                    chk_int_freq_ratio(fH0, fL, "0.FH0/0.FL", amb);
                }
            }
            return;
	  case "3xH":
	  case "3x1":
            chk_freq_amb_keys(amb, opmodes[0], f_n0n);
            chk_freq_amb_keys(amb, opmodes[1], f_n0n);
            chk_freq_amb_keys(amb, opmodes[2], f_n0n);
            fH0 = freqvalue("FH0;"+opmodes[0], out err);
            f1H0 = freqvalue("FH0;"+opmodes[1], out ee);
            double f2H0 = freqvalue("FH0;"+opmodes[2], out eee);
            if (! err && ! ee && ! eee) {
                if (!chk_freq_set(new double[]{ fH0, f1H0, f2H0 })) {
                    // Both later frequencies become offsets from the first. Example: 100, 110, 101
                    // give offsets 10 and 1; 100/10=10 and 10/1=10 both pass.
                    f1H0 -= fH0;
                    f2H0 -= fH0;
                    chk_int_freq_ratio(fH0, f1H0, "0.FH0/(1.FH0-0.FH0)", amb);
                    chk_int_freq_ratio(f1H0, f2H0, "(1.FH0-0.FH0)/(2.FH0-0.FH0)", amb);
                }
            }
            return;
       // A key not among the sixteen cases above ends here with an error.
       default:  m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Unknown AmbTypeKey: "+amb);
    	    break;
        }
    }

    /// <summary>
    /// Reports each freq;opmode combination that has no correction in ht. Starting from every key
    /// of m_freqtype_opmodet, each key found in ht is removed, and whatever is left is missing. A
    /// key in ht that is absent from the full table throws, which cannot happen when ht was filled
    /// through hash_freq_opmodes, because that method stores only known keys.
    /// </summary>
    private void chk_corr4all(XmlNode xn, string s, Hashtable ht) {
        ArrayList left_freq = new ArrayList(ht.Keys);
        if (left_freq.Count == 0) return;
        ArrayList left_all = new ArrayList(m_freqtype_opmodet.Keys);
        do {
            string str = (string)left_freq[0];
            if (! left_all.Contains(str)) {
                throw new Exception("Bad hashtable for node "+xn.Name);
            }
            left_freq.RemoveAt(0);
            left_all.Remove(str);
        } while (left_freq.Count > 0 && left_all.Count > 0);
        if (left_all.Count > 0) {
            foreach (object ob in left_all) {
                m_verrors.RaiseVfyEvent(xn, eventcode.MINOR_ERROR, "No "+s+" correction for '"+(string)ob+"'");
            }
        }
    }

    /// <summary>
    /// Keys gathered in m_dev_oft by chk_HF and chk_LF are removed from a copy of the combination
    /// table, so whatever remains has no device parameters.
    /// </summary>
    private void chk_fparam() {
        // check that all fkey+opmodekeys have FDevice_Parameters elements
        Hashtable ht = new Hashtable(m_freqtype_opmodet, 1.0F);
        // remove from ht the keys that have device parameters
        foreach (DictionaryEntry en in m_dev_oft) {
            // A device key missing from the combination table is treated as an internal
            // inconsistency and throws instead of raising an event.
            if (ht.Contains(en.Key)) ht.Remove(en.Key);
            else throw new Exception("Key not found in freq+opmode table: "+(string)en.Key);
        }
        // The rest must have FDevice_Parameters
        if (m_has_rf) {
            // The remaining keys are reported only when an RF module was detected by frequency().
            foreach (DictionaryEntry en in ht) {
                string key = (string) en.Key;
                // key[1] is the character after 'F', so "FL;M1" reports a missing
                // LFDevice_Parameters and "FH0;M1" a missing HFDevice_Parameters.
                m_verrors.RaiseVfyEvent((XmlNode)en.Value, eventcode.ERROR, "No "+key[1]+"FDevice_Parameters for: "+key);
            }
        }
    }

    // check that all opmodes have frequencies
    private void chk_freq4opmode() {
        // The 1.0F argument is the load factor of the copied table; the copy is trimmed while
        // m_opmodet stays intact.
        Hashtable ht = new Hashtable(m_opmodet, 1.0F);
        //remove from ht the opmodes found in freq4, if any
        foreach (DictionaryEntry en in m_freqtype_opmodet) {
            string aa = (string)en.Key;
            int h = aa.IndexOf(';');
            if (h<0) {
                m_verrors.RaiseVfyEvent(eventcode.SEVERE, "Bad freq+opmode table entry: "+aa);
                continue;
            }
            // The opmode part follows the first ';'; for example "FH0;M1" leaves "M1".
            aa = aa.Substring(h+1);
            if (ht.Contains(aa)) {
                ht.Remove(aa);
            }
        }
        // Opmodes still left were not named by any Frequency element.
        foreach (DictionaryEntry en in ht) {
            m_verrors.RaiseVfyEvent((XmlNode)en.Value, eventcode.ERROR, "No frequencies defined for opmode: "+en.Key);
        }
    }

    /// <summary>
    /// f has three slots in the order FL, FH0, FH1, matching f_l01, which also supplies the key
    /// names. A non-empty slot means key;om must exist, and a null or empty slot means it must not.
    /// Example: f_l0n with om "M1" requires FL;M1 and FH0;M1 and forbids FH1;M1.
    /// </summary>
    private void chk_freq_amb_keys(string amb, string om, string[] f) {
        if (f.Length != 3) { m_verrors.RaiseVfyEvent(eventcode.WARNING, "FreqTypeKey array length must be 3"); }
        for (int i=0; i<f.Length; ++i) {
            string s = f[i];
            bool must_have = s != null && s != "";
            string key = f_l01[i];
            string t = key+";"+om;
            bool has_it = m_freqtype_opmodet.Contains(t);
            if (must_have) {
                if (!has_it) {
                    m_verrors.RaiseVfyEvent(m_err_node, eventcode.ERROR, key+" must be defined for AmbTypeKey "+amb);
                }
            }
            else if (has_it) {
                m_verrors.RaiseVfyEvent(m_err_node, eventcode.ERROR, key+" invalid for AmbTypeKey "+amb);
            }
        }
    }

    /// <summary>
    /// For each non-comment child, the freq;opmode coverage is recorded and Correction and Value
    /// are parsed; the parsed values are discarded and only the parse outcome matters. Coverage is
    /// then checked with chk_corr4all.
    /// </summary>
    private void cgain() {
        Hashtable hcgain = new Hashtable();
        XmlNode cgain = (XmlNode)m_topnodest["corrgrp:corr:C.GainGroup"];
        if (cgain == null) return;
        for (cgain = cgain.FirstChild; cgain!=null; cgain = cgain.NextSibling) {
            if (cgain.NodeType == XmlNodeType.Comment) continue;
            hash_freq_opmodes(cgain, hcgain);
            bool err;
            intattrvalue(cgain, "Correction", out err);
            doubleattrvalue(cgain, "Value", out err, false);
        }
        chk_corr4all(cgain, "C.Gain", hcgain);

    }

    /// <summary>
    /// Checks the signal (FSYNTHESIZER) and heterodyne (RSYNTHESIZER) oscillator limits, then
    /// checks each HFDevice_Parameters against those limits and against the defined frequencies.
    /// Keys that pass are recorded in m_dev_oft for chk_fparam.
    /// </summary>
    private void chk_HF() {
        XmlNode synt = (XmlNode)m_topnodest["proc:hwc:FSYNTHESIZER"];
        if (synt == null) {
            m_verrors.RaiseVfyEvent(eventcode.ERROR, "Element hwc:FSYNTHESIZER is not defined");
        }
        synt = findpath(synt, "hwc:Oscillators/hwc:Oscillator", true);
        bool err, ea;
        // Divider and multiplier limits must be ordered min <= max; the comparison runs only when
        // both attributes were read.
        int dmax = intattrvalue(synt, "DividerMax", out err, numtype.POSITIVE);
        int dmin = intattrvalue(synt, "DividerMin", out ea, numtype.POSITIVE);
        err = err || ea;
        if (!err && (dmin>dmax))
            m_verrors.RaiseVfyEvent(synt, eventcode.ERROR, "HF signal: DividerMin > DividerMax");
        int mulmax = intattrvalue(synt, "MultiplierMax", out err, numtype.POSITIVE);
        int mulmin = intattrvalue(synt, "MultiplierMin", out ea, numtype.NONNEGATIVE);
        err = err || ea;
        if (!err && (mulmin>mulmax))
            m_verrors.RaiseVfyEvent(synt, eventcode.ERROR, "HF signal: MultiplierMin > MultiplierMax");
        double refhi = doubleattrvalue(synt, "ReferenceHigh", out err, numtype.POSITIVE, false);
        double reflo = doubleattrvalue(synt, "ReferenceLow", out ea, numtype.NONNEGATIVE, false);
        if (!err && !ea && reflo>refhi)
            m_verrors.RaiseVfyEvent(synt, eventcode.ERROR, "HF signal: ReferenceHigh < ReferenceLow");
        // DivK -> OutputDivider element of the signal synthesizer, used later to look up the
        // filter frequency range.
        Hashtable highfreqflimit = filter_range(synt);
    
	// check hetero synthesizer
        synt = findpath((XmlNode)m_topnodest["proc:hwc:RSYNTHESIZER"],
                        "hwc:Oscillators/hwc:Oscillator", true);
        int dmax_h = intattrvalue(synt, "DividerMax", out err, numtype.POSITIVE);
        int dmin_h = intattrvalue(synt, "DividerMin", out ea, numtype.POSITIVE);
        err = err || ea;
        if (!err && (dmin_h>dmax_h))
            m_verrors.RaiseVfyEvent(synt, eventcode.ERROR, "HF heterodyne: DividerMin > DividerMax");
        int mulmax_h = intattrvalue(synt, "MultiplierMax", out err, numtype.POSITIVE);
        int mulmin_h = intattrvalue(synt, "MultiplierMin", out ea, numtype.NONNEGATIVE);
        err = err || ea;
        if (!err && (mulmin_h>mulmax_h))
            m_verrors.RaiseVfyEvent(synt, eventcode.ERROR, "HF heterodyne: MultiplierMin > MultiplierMax");
        double refhi_h = doubleattrvalue(synt, "ReferenceHigh", out err, numtype.POSITIVE, false);
        double reflo_h = doubleattrvalue(synt, "ReferenceLow", out ea, numtype.NONNEGATIVE, false);
        if (!err && !ea && reflo_h>refhi_h)
            m_verrors.RaiseVfyEvent(synt, eventcode.ERROR, "HF heterodyne: ReferenceHigh < ReferenceLow");
        Hashtable highfreqflimit_h = filter_range(synt);
    
        synt = findpath((XmlNode)m_topnodest["hwc:HardwareSettings"], "hwc:HFDevice", true);
        // The walk starts at the first HFDevice and continues over its siblings, acting only on
        // elements named hwc:HFDevice.
        for (XmlNode node=synt; node!=null; node=node.NextSibling) {
            if (node.Name == "hwc:HFDevice") {
                synt = node;
                // The RoleS and RoleH values are read but not used.
                attrvalue(synt, "RoleS");
                attrvalue(synt, "RoleH");
                for (synt = synt.FirstChild; synt != null; synt = synt.NextSibling) {
                    if (synt.NodeType==XmlNodeType.Element && synt.Name == "hwc:HFDevice_Parameters") {
                        Hashtable hfreqops = ht_freq_opmodes(synt);
                        foreach (DictionaryEntry en in hfreqops)
                            if (((string)en.Key).StartsWith("FL")) {
                                m_verrors.RaiseVfyEvent(synt, eventcode.ERROR, "FreqTypeKey FL are not allowed in hwc:HFDevice_Parameters");
                            }
                        bool b = boolattrvalue(synt, "Active", out err);
                        if (!err && ! b) {
                            m_verrors.RaiseVfyEvent(synt, eventcode.WARNING, "HF synthesizer is not active");
                        }
                        int mulsi = intattrvalue(synt, "MultiplierS", out err, numtype.NONNEGATIVE);
                        if (!err) chk_range(mulsi, mulmin, mulmax, synt, "HF signal: MultiplierS");
                        int mulhi = intattrvalue(synt, "MultiplierH", out err, numtype.NONNEGATIVE);
                        if (!err) chk_range(mulhi, mulmin_h, mulmax_h, synt, "HF heterodyne: MultiplierH");

                        int div;
                        // DivK is optional and defaults to 1; when given it must be 1, 2, 4 or 8.
                        if (synt.Attributes["DivK"] != null) {
                            div = intattrvalue(synt, "DivK", out err, numtype.POSITIVE);
                            if (!err && bad_divk(div)) {
                                m_verrors.RaiseVfyEvent(synt, eventcode.ERROR, "HF signal: invalid DivK value: "+div);
                            }
                        }
                        else div = 1;
                        // Unless m_is_ba83 is set, the signal and heterodyne multipliers must
                        // differ by exactly 20, for example MultiplierS=120 with MultiplierH=100.
                        if (!m_is_ba83 && (mulsi-mulhi)!=20) {
                            m_verrors.RaiseVfyEvent(synt, eventcode.ERROR, "Difference MultS-MultH must be 20");
                        }
                        // filter_range keys are boxed ints, and Hashtable compares keys with
                        // Equals, so the int div finds its entry.
                        XmlNode range = (XmlNode)highfreqflimit[div];
                        double freqhi, freqlo;
                        // With no range, or with an unreadable limit, the bounds fall back to 0
                        // and double.MaxValue so that chk_range does not add a second report for
                        // the same cause.
                        if (range == null) {
                            m_verrors.RaiseVfyEvent(synt, eventcode.ERROR, "HF signal: no filter range specified for DivK="+div);
                            freqhi = double.MaxValue;
                            freqlo = 0;
                        }
                        else {
                            freqhi = doubleattrvalue(range, "HighFrequencyLimit", out err, numtype.POSITIVE, false);
                            freqlo = doubleattrvalue(range, "LowFrequencyLimit", out ea, numtype.NONNEGATIVE, false);
                            if (!err && !ea && freqlo>freqhi)
                                m_verrors.RaiseVfyEvent(synt, eventcode.ERROR, "HF signal: HighFrequencyLimit < LowFrequencyLimit");
                            if (err) freqhi = double.MaxValue;
                            if (ea) freqlo = 0;
                        }
                        // and heterodyne
                        range = (XmlNode)highfreqflimit_h[div];
                        double freqhi_h, freqlo_h;
                        if (range == null) {
                            m_verrors.RaiseVfyEvent(synt, eventcode.ERROR, "HF signal: no filter range specified for DivK="+div);
                            freqhi_h = double.MaxValue;
                            freqlo_h = 0;
                        }
                        else {
                            freqhi_h = doubleattrvalue(range, "HighFrequencyLimit", out err, numtype.POSITIVE, false);
                            freqlo_h = doubleattrvalue(range, "LowFrequencyLimit", out ea, numtype.NONNEGATIVE, false);
                            if (!err && !ea && freqlo_h>freqhi_h)
                                m_verrors.RaiseVfyEvent(synt, eventcode.ERROR, "HF heterodine: HighFrequencyLimit < LowFrequencyLimit");
                            if (err) freqhi_h = double.MaxValue;
                            if (ea) freqlo_h = 0;
                        }
                        if (mulsi <= mulhi) {
                            m_verrors.RaiseVfyEvent(synt, eventcode.ERROR, "HF: signal frequency must be above heterodine");
                        }

                        // Each freq;opmode key of this element is checked against the
                        // CommonParameters registered for it in m_commpart, which supply
                        // FSyntDivider and RefDividerA.
                        foreach (DictionaryEntry en in hfreqops) {
                            range = (XmlNode)m_commpart[en.Key];
                            // This overwrites the shared field m_isyndiv with the divider of the
                            // current key.
                            m_isyndiv = intattrvalue(range, "FSyntDivider", out ea, numtype.POSITIVE);
                            int isynd = intattrvalue(range, "RefDividerA", out ea, numtype.POSITIVE);
                            // The reference frequency is the crystal frequency divided by
                            // RefDividerA. Example: Fcrystal=40 and RefDividerA=8 give 5.
                            double fcode = m_fcrystal/isynd;
                            double freq = doubleattrvalue((XmlNode)m_freqtype_opmodet[en.Key], "Value", out ea, numtype.POSITIVE, false);
                            if (!ea) {
                                chk_range(fcode, reflo, refhi, synt, "HF signal: reference");
                                double fcalc;
                                // Example continued: MultiplierS=100, FSyntDivider=2 and DivK=1
                                // give 5*100/2/1 = 250, which must match the defined Value.
                                fcalc = fcode*mulsi/m_isyndiv/div;
                                if (cmp_freq(freq, fcalc)) {
                                    m_verrors.RaiseVfyEvent(synt, eventcode.ERROR,
                                        "HF: calculated="+fcalc+"; defined="+freq);
                                }
                                chk_range(fcalc, freqlo, freqhi, synt, "HF signal: frequency");

                                // The heterodyne frequency uses the same reference and dividers
                                // with MultiplierH, and is range-checked against the heterodyne
                                // synthesizer limits.
                                fcalc = fcode*mulhi/m_isyndiv/div;
                                chk_range(fcode, reflo_h, refhi_h, synt, "HF heterodine: reference");
                                chk_range(fcalc, freqlo_h, freqhi_h, synt, "HF heterodine: frequency");

                                // A key claimed by a second device parameter element is an error;
                                // otherwise it is recorded so that chk_fparam can find keys with
                                // no device parameters.
                                if (m_dev_oft.Contains(en.Key)) {
                                    m_verrors.RaiseVfyEvent(synt, eventcode.ERROR, "Multiple definition of HFDevice_Parameters for keys: "+(string)en.Key);
                                }
                                else {
                                    m_dev_oft.Add(en.Key, en.Value);	// later to check if all are defined
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each LFDevice_Parameters: FH0/FH1 keys are rejected, and each defined frequency must
    /// equal Fcrystal/RefDividerB. Example: Fcrystal=40 and RefDividerB=8 require a Value of 5.
    /// Keys are recorded in m_dev_oft as in chk_HF.
    /// </summary>
    private void chk_LF() {
        XmlNode lfnode = findpath((XmlNode)m_topnodest["hwc:HardwareSettings"], "hwc:LFDevice", true);

        lfnode = lfnode.FirstChild;
        for (; lfnode!=null; lfnode = lfnode.NextSibling) {
            if (lfnode.NodeType==XmlNodeType.Element && lfnode.Name == "hwc:LFDevice_Parameters") {
                Hashtable hfreqops = ht_freq_opmodes(lfnode);
                // check that FH0 and FH1 are not used in hwc:LFDevice_Parameters:
                foreach (DictionaryEntry en in hfreqops)
                    if (((string)en.Key).StartsWith("FH")) {
                        m_verrors.RaiseVfyEvent(lfnode, eventcode.ERROR, "FreqTypeKey FH0/FH1 are not allowed in hwc:LFDevice_Parameters");
                    }
                bool err;
                int refdiv_b = intattrvalue(lfnode, "RefDividerB", out err, numtype.POSITIVE);
                // Without a readable RefDividerB the frequency comparison and the key registration
                // are both skipped for this element.
                if (!err) {
                    foreach (DictionaryEntry en in hfreqops) {
                        double freq = doubleattrvalue((XmlNode)m_freqtype_opmodet[en.Key], "Value", out err, numtype.POSITIVE, false );
                        if (!err) {
                            double fcalc = m_fcrystal/refdiv_b;
                            if (cmp_freq(freq, fcalc))
                                m_verrors.RaiseVfyEvent(lfnode, eventcode.ERROR,
                                    "LF: calculated="+fcalc+"; defined="+freq);
                        }
                        if (m_dev_oft.Contains(en.Key)) {
                            m_verrors.RaiseVfyEvent(lfnode, eventcode.ERROR,
                                    "Multiple definition of LFDevice_Parameters, key: "+(string)en.Key);
                        }
                        else {
                            m_dev_oft.Add(en.Key, en.Value);	// later to check if all are defined
                        }
                    }	// foreach DictionaryEntry in hfreqops
                }	// if (!err)
            }	// if (lfnode.Name == ...LFDevice_Parameters)
        }	// for (lfnode = lfnode.FirstChild...)
    }

    /// <summary>
    /// Shared check for the three temperature correction groups: the group is named "C."+s+"Group",
    /// and each child carries its values in an attribute named s, which is validated as a double
    /// list with the extra arguments 5 and 7.
    /// </summary>
    private void cltemp(string s) {
        Hashtable hfreqops = new Hashtable();
        XmlNode node = (XmlNode)m_topnodest["corrgrp:corr:C."+s+"Group"];
        if (node == null) return;
        for (node=node.FirstChild; node!=null; node = node.NextSibling) {
            if (node.NodeType == XmlNodeType.Comment) continue;
            hash_freq_opmodes(node, hfreqops);
            if (node != null) {
                chk_doublelist((XmlNode)node.Attributes[s], 5, 7);
            }
        }
    }

    /// <summary>
    /// Validates marker data per freq;opmode combination, then reports combinations that have no
    /// marker data, but only when at least one combination has some.
    /// </summary>
    private void cmarkerdata() {
        Hashtable hfreqops = new Hashtable();
        XmlNode xn2, corrm = xn2 = (XmlNode)m_topnodest["corrgrp:corr:C.MarkerDataGroup"];
        if (xn2 == null) return;
        for (xn2=xn2.FirstChild; xn2!=null; xn2 = xn2.NextSibling) {
            if (xn2.NodeType == XmlNodeType.Comment) continue;
            hash_freq_opmodes(xn2, hfreqops);
            XmlNode attrm = xn2.Attributes["MarkerData"];
            // The returned count must be a multiple of 3: 9 values pass, 10 do not.
            int mdlen = chk_doublelist(attrm);
            if (mdlen%3 != 0) {
                m_verrors.RaiseVfyEvent(attrm, eventcode.MINOR_ERROR, "Length of MarkerData is not multiple of 3");
            }
        }
        // As in cbus_params, full coverage needs a count equal to the table size, because
        // hash_freq_opmodes stores only known keys and no duplicates.
        if (hfreqops.Count > 0 && hfreqops.Count != m_freqtype_opmodet.Count) {
            foreach (DictionaryEntry en in m_freqtype_opmodet) {
                if (!hfreqops.Contains(en.Key)) {
                    m_verrors.RaiseVfyEvent(corrm, eventcode.MINOR_ERROR, "Operation mode "+en.Key+" has no marker data");
                }
            }
        }
    }

    /// <summary>
    /// Collects every Configuration under every ConfigurationGroup into m_conft by ConfKey and
    /// checks that both ConfKey and Name are unique across all groups. The Default attribute of
    /// Configurations must name one of the collected keys.
    /// </summary>
    private void configuration() {
        ArrayList glist = new ArrayList();
        XmlNode conf, defnode = conf = (XmlNode)m_topnodest["Configurations"];
        string def = attrvalue(conf, "Default");
        for (conf=conf.FirstChild; conf!=null; conf=conf.NextSibling) {
            if (conf.NodeType==XmlNodeType.Element && conf.Name == "ConfigurationGroup") {
                glist.Add(conf);
            }
        }
        m_conft = new Hashtable();
        Hashtable cnames = new Hashtable();
        foreach (Object o in glist) {
            for (conf=((XmlNode)o).FirstChild; conf!=null; conf=conf.NextSibling) {
                if (conf.NodeType==XmlNodeType.Element && conf.Name == "Configuration") {
                    string key = attrvalue(conf, "ConfKey");
                    // An empty ConfKey is reported but still stored, so a second empty ConfKey is
                    // also reported as a duplicate.
                    if (key == "") {
                        m_verrors.RaiseVfyEvent(conf, eventcode.ERROR, "Empty ConfKey");
                    }
                    if (m_conft.Contains(key)) {
                        m_verrors.RaiseVfyEvent(conf, eventcode.ERROR, "Duplicate ConfKey: "+key);
                    }
                    else {
                        m_conft.Add(key, conf);
                    }
                    key = attrvalue(conf, "Name");
                    if (key == "") {
                        m_verrors.RaiseVfyEvent(conf, eventcode.MINOR_ERROR, "Empty configuration name");
                    }
                    if (cnames.Contains(key)) {
                        m_verrors.RaiseVfyEvent(conf, eventcode.ERROR, "Duplicate configuration name: "+key);
                    }
                    else {
                        cnames.Add(key, conf);
                    }
                }
            }
        }
        // When Default is missing from m_conft, the error is raised on the Configurations element.
        if (! m_conft.Contains(def)) {
            m_verrors.RaiseVfyEvent(defnode, eventcode.ERROR, "Default configuration not found: "+def);
        }
    }

    /// <summary>
    /// Registers each non-comment child of Configurations by Name through hashadd, then warns about
    /// an empty name.
    /// </summary>
    private void configurationgroup() {
        Hashtable cgtab = new Hashtable();
        for (XmlNode cg= ((XmlNode)m_topnodest["Configurations"]).FirstChild; cg != null; cg= cg.NextSibling)
            if (cg.NodeType != XmlNodeType.Comment)
                hashadd(cg, "ConfigurationGroup", "Name", cgtab);
        // check Name
        foreach (DictionaryEntry en in cgtab) {
            if ((string)en.Key == "") {
                m_verrors.RaiseVfyEvent((XmlNode)en.Value, eventcode.WARNING, "Empty ConfigurationGroup Name");
            }
        }
    }

    /// <summary>
    /// OptXTX and OptXTY must lie strictly between -32768 and 32768; -32768 itself is rejected and
    /// 32767.9 is accepted.
    /// </summary>
    private void coptxt() {
        Hashtable hfreqops = new Hashtable();
        XmlNode coptx = (XmlNode)m_topnodest["corrgrp:corr:C.OptXTalkGroup"];
        if (coptx == null) return;
        for (coptx=coptx.FirstChild; coptx!=null; coptx=coptx.NextSibling) {
            if (coptx.NodeType == XmlNodeType.Comment) continue;
            hash_freq_opmodes(coptx, hfreqops);
            bool err;
            double val = doubleattrvalue(coptx, "OptXTX", out err, true);
            if (! err && Math.Abs(val)>=32768) m_verrors.RaiseVfyEvent(coptx, eventcode.ERROR, "Invalid OptXTX value");
            val = doubleattrvalue(coptx, "OptXTY", out err, true);
            if (! err && Math.Abs(val)>=32768) m_verrors.RaiseVfyEvent(coptx, eventcode.ERROR, "Invalid OptXTY value");
        }
    }


    /// <summary>
    /// Each correction check returns at once when its group was not registered under "corrgrp:" by
    /// inittables, so absent groups are simply skipped.
    /// </summary>
    private void corrections() {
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

    /// <summary>
    /// Same pattern as cgain: records coverage, parses PhZ and discards the value, then reports
    /// combinations without a phase correction.
    /// </summary>
    private void cphaseinfo() {
        Hashtable hcphin = new Hashtable();
        XmlNode cph = (XmlNode)m_topnodest["corrgrp:corr:C.PhaseInfoGroup"];
        if (cph == null) return;
        for (cph=cph.FirstChild; cph!=null; cph=cph.NextSibling) {
            if (cph.NodeType == XmlNodeType.Comment) continue;
            hash_freq_opmodes(cph, hcphin);
            bool err;
            doubleattrvalue(cph, "PhZ", out err, false);
        }
        chk_corr4all(cph, "C.PhaseInfo", hcphin);
    }

    /// <summary>
    /// Maps each valid DivK of an oscillator's OutputDivider children to its element; invalid DivK
    /// values are reported and left out. A null node gives an empty table.
    /// </summary>
    private Hashtable filter_range(XmlNode xn) {
        Hashtable res = new Hashtable();
        if (xn != null) {
            for (xn=xn.FirstChild; xn!=null; xn=xn.NextSibling) {
                if (xn.NodeType==XmlNodeType.Element && xn.Name=="hwc:OutputDivider") {
                    bool err;
                    int divk = intattrvalue(xn, "DivK", out err, numtype.POSITIVE);
                    if (!err) {
                        if (bad_divk(divk)) {
                            m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Invalid DivK value: "+divk);
                        }
                        else {
                            res.Add(divk, xn);
                        }
                    }
                }
            }
        }
        return res;
    }

    /// <summary>
    /// Key check delegate for chk_keylist; htcheck tests the key against the FreqTypeKey table.
    /// </summary>
    private bool freqcheck(string s) {
        return htcheck(s, m_freqtypet);
    }

    /// <summary>
    /// The Order attribute of FrequencyGroup must contain only known keys. Each Frequency child is
    /// registered in m_freqtypet by FreqTypeKey, must be a known key, and should appear in Order
    /// (only a warning when it does not).
    /// </summary>
    private void freqtypes() {
        XmlNode ft = findpath((XmlNode)m_topnodest["OperationModes"], "FrequencyGroup", true);
        if (ft != null) {
            Hashtable fol = new Hashtable();
            hashadd(ft, "FrequencyGroup", "Order", fol);
            foreach (DictionaryEntry en in fol) {
                if (! Freqkeys.Contains(en.Key)) {
                    m_verrors.RaiseVfyEvent((XmlNode)en.Value, eventcode.ERROR, "Illegal FreqTypeKey: "+en.Key);
                }
            }
            for (ft=ft.FirstChild; ft!=null; ft=ft.NextSibling)
                if (ft.NodeType != XmlNodeType.Comment)
                    hashadd(ft, "Frequency", "FreqTypeKey", m_freqtypet, false);
            // check that FreqTypeKey objects are in Order list ...
            foreach (DictionaryEntry en in m_freqtypet) {
                if (! Freqkeys.Contains(en.Key)) {
                    m_verrors.RaiseVfyEvent((XmlNode)en.Value, eventcode.ERROR, "Illegal FreqTypeKey: "+en.Key);
                }
                else if (! fol.Contains(en.Key)) {
                    m_verrors.RaiseVfyEvent((XmlNode)en.Value, eventcode.WARNING, "FreqTypeKey not in 'Order list': "+en.Key);
                }
            }
        }
    }

    /// <summary>
    /// For every freq;opmode key of the HF convolution device, the formula frequency
    /// Fcr*MultS/(RDA*FDiv*K) is computed, stored per opmode in m_freqopmodevalst, compared with
    /// the defined value, and the periods-to-window ratio is checked against the multiplier
    /// difference.
    /// </summary>
    private void chk_freqforulaHF(Hashtable _convdevh) {
        double fcrystal = m_fcrystal;
        Hashtable hfopt = new Hashtable();
        XmlNode hfdev = findpath((XmlNode)m_topnodest["hwc:HardwareSettings"], "hwc:HFDevice/hwc:HFDevice_Parameters", false);
        if (hfdev == null) {
            m_verrors.RaiseVfyEvent((XmlNode)m_topnodest["hwc:HardwareSettings"], eventcode.ERROR, "HardwareSettings should contain hwc:HFDevice/hwc:HFDevice_Parameters");
            return;
        }
        for (; hfdev != null; hfdev = hfdev.NextSibling) {
            if (hfdev.NodeType == XmlNodeType.Element && hfdev.Name == "hwc:HFDevice_Parameters") {
                hashadd(hfdev, "hwc:HFDevice_Parameters", "OpModeKey", hfopt);
            }
        }
        foreach (DictionaryEntry en in _convdevh) {
            string omkey = (string)en.Key;
            // A missing CommonParameters entry ends the whole method, so keys after it are not
            // checked.
            if (!m_commpart.Contains(omkey)) {
                m_verrors.RaiseVfyEvent((XmlNode)m_topnodest["hwc:HardwareSettings"], eventcode.ERROR, "HardwareSettings should contain hwc:CommonParameters for:"+omkey);
                return;
            }
            XmlNode comon = (XmlNode)m_commpart[omkey];
            XmlNode conv = (XmlNode)en.Value;
            bool errx, bad;
            int initwindow = intattrvalue(comon, "WindowLength", out errx, numtype.POSITIVE);
            bad = errx;
            int convtimes = intattrvalue(conv, "NPeriods", out errx, numtype.POSITIVE);
            bad |= errx;
            int synt_div = intattrvalue(comon, "RefDividerA", out errx, numtype.POSITIVE);
            bad |= errx;
            int synt_divs = intattrvalue(comon, "FSyntDivider", out errx, numtype.POSITIVE);
            bad |= errx;
            double freqdev = doubleattrvalue((XmlNode)m_freqtype_opmodet[omkey], "Value", out errx, false);
            // The opmode part after the first ';' selects the HFDevice_Parameters; a key without
            // ';' gives IndexOf -1, so the whole key is used.
            string hfkey = omkey.Substring(omkey.IndexOf(';')+1);
            if (!hfopt.Contains(hfkey)) {
                m_verrors.RaiseVfyEvent((XmlNode)m_topnodest["hwc:HardwareSettings"], eventcode.ERROR, "HardwareSettings should contain hwc:HFDevice_Parameters for:"+hfkey);
            }
            else {
                hfdev = (XmlNode)hfopt[hfkey];
                int synt_mulS = intattrvalue(hfdev, "MultiplierS", out errx, numtype.POSITIVE);
                bad |= errx;
                int synt_mulH = intattrvalue(hfdev, "MultiplierH", out errx, numtype.POSITIVE);
                bad |= errx;
                int output_div = 1;
                if (hfdev.Attributes["DivK"] != null) {
                    output_div = intattrvalue(hfdev, "DivK", out errx, numtype.POSITIVE);
                    bad |= errx;
                }
                // Example: Fcr=40, MultS=100, RDA=8, FDiv=2, K=1 give 40*100/16 = 250; the cast to
                // double avoids integer division.
                double freqcalc = fcrystal*synt_mulS/((double)(synt_div*synt_divs*output_div));
                if (m_freqopmodevalst[hfkey] == null)
                    m_freqopmodevalst[hfkey] = new ArrayList();
                ArrayList afreqop = (ArrayList)m_freqopmodevalst[hfkey];
                afreqop.Add(freqcalc);
                double frdif = Math.Abs(freqcalc - freqdev);
                // The tolerance is relative: for a defined value of 250 a difference above 0.0025
                // is reported.
                if (frdif > (freqdev*0.00001))
                    m_verrors.RaiseVfyEvent(conv, eventcode.ERROR, "Too big Abs(Freq.Value – FCr * SMult / (RDA * FDiv * K)): "+frdif+" for "+omkey);
                // Both sides use integer division. Example: MultS-MultH=20 and RDA*FDiv*K=16 give
                // 1, so NPeriods/WindowLength must also truncate to 1 (for example 3/2).
                if (!bad && convtimes/initwindow != (synt_mulS-synt_mulH)/(synt_div*synt_divs*output_div)) {
                    m_verrors.RaiseVfyEvent(m_topnodest["hwc:HardwareSettings"] as XmlNode, eventcode.ERROR, "NP / WL != (SMult - HMult) / (RDA * FDiv * K) for:"+hfkey);
                }
            }
        }
    }

    /// <summary>
    /// LF counterpart of chk_freqforulaHF, with frequency Fcr*NP/WL. In convolution modes C4, C5
    /// and C7 with no LFDevice_Parameters, BitGenDeviceBR18_Parameters are used instead, and the
    /// window rule is checked against LSequence and a list of NPeriods.
    /// </summary>
    private void chk_freqforulaLF(Hashtable _convdevh) {
        double fcrystal = m_fcrystal;
        Hashtable hfopt = new Hashtable();
        // dbr marks the modes that accept the extra /3 and /5 factors in the window rules below.
        bool dbr = m_convmode == "C4" || m_convmode == "C5" || m_convmode == "C7";
        bool quadNP = false;
        XmlNode lfdev = findpath((XmlNode)m_topnodest["hwc:HardwareSettings"], "hwc:LFDevice/hwc:LFDevice_Parameters", false);
        if (lfdev == null && dbr) {
            lfdev = findpath((XmlNode)m_topnodest["hwc:HardwareSettings"], "hwc:BitGenDeviceBR18/hwc:BitGenDeviceBR18_Parameters", true);
            for (; lfdev != null; lfdev = lfdev.NextSibling) {
                if (lfdev.NodeType == XmlNodeType.Element && lfdev.Name == "hwc:BitGenDeviceBR18_Parameters") {
                    hashadd(lfdev, "hwc:BitGenDeviceBR18_Parameters", "OpModeKey", hfopt);
                }
            }
            quadNP = true;
        }
        else {
            for (; lfdev != null; lfdev = lfdev.NextSibling) {
                if (lfdev.NodeType == XmlNodeType.Element && lfdev.Name == "hwc:LFDevice_Parameters") {
                    hashadd(lfdev, "hwc:LFDevice_Parameters", "OpModeKey", hfopt);
                }
            }
        }

        foreach (DictionaryEntry en in _convdevh) {
            string omkey = (string)en.Key;
            string lfkey = omkey.Substring(omkey.IndexOf(';')+1);
            if (!m_commpart.Contains(omkey)) {
                m_verrors.RaiseVfyEvent((XmlNode)m_topnodest["hwc:HardwareSettings"], eventcode.ERROR, "HardwareSettings should contain hwc:CommonParameters for:"+omkey);
                return;
            }
            XmlNode comon = (XmlNode)m_commpart[omkey];
            XmlNode conv = (XmlNode)en.Value;
            bool errx;
            int initwindow = intattrvalue(comon, "WindowLength", out errx, numtype.POSITIVE);
            int convtimes = intattrvalue(conv, "NPeriods", out errx, numtype.POSITIVE);
            // Example: Fcr=40, NP=5, WL=1000 give 0.2, which must match the defined value within
            // the relative tolerance of 1e-5.
            double freqcalc = fcrystal*convtimes/((double)initwindow);
            if (m_freqopmodevalst[lfkey] == null)
                m_freqopmodevalst[lfkey] = new ArrayList();
            ArrayList afreqop = (ArrayList)m_freqopmodevalst[lfkey];
            afreqop.Add(freqcalc);
            double freqdev = doubleattrvalue((XmlNode)m_freqtype_opmodet[omkey], "Value", out errx, false);
            double frdif = Math.Abs(freqcalc - freqdev);
            if (frdif > (freqdev*0.00001))
                m_verrors.RaiseVfyEvent(conv, eventcode.ERROR, "Too big Abs(Freq.Value –FCr*NP/WL): "+frdif+" for "+omkey);
            if (!hfopt.Contains(lfkey)) {
                m_verrors.RaiseVfyEvent((XmlNode)m_topnodest["hwc:HardwareSettings"], eventcode.ERROR, "HardwareSettings should contain hwc:BitGenDeviceBR18 for:"+lfkey);
            }
            else {
                // check if we obey to some simple rules
                lfdev = (XmlNode)hfopt[lfkey];
                // cwin = WL/NP in integer arithmetic must equal L/NP for some NP in the list, or,
                // when the list has one entry, L/NP/3 or L/NP/5. Example: WL=1000, NP=10 give
                // cwin=100; LSequence=3000 with list "10" gives 300, and 300/3=100 passes.
                if (quadNP) {
                    int NL = intattrvalue(lfdev, "LSequence", out errx, numtype.POSITIVE);
                    string sNP = attrvalue(lfdev, "NPeriods");
                    int[] NPSset = InvDouble.StringToIntList(sNP, new char[]{ ' ' }).ToArray();
                    int cwin = initwindow/convtimes;
                    bool look4 = false;
                    for (int ix=0; ix<NPSset.Length; ++ix) {
                        int NP = NPSset[ix];
                        if (cwin == NL/NP/1) {
                            look4 = true;
                            break;
                        }
                        else if (NPSset.Length==1 &&
                                  ((cwin == NL/NP/3) || (cwin == NL/NP/5))) {
                            look4 = true;
                            break;
                        }
                    }
                    if (!look4) {
                        m_verrors.RaiseVfyEvent((XmlNode)m_topnodest["hwc:HardwareSettings"],
                                                    eventcode.ERROR, "WL/NP!=L/T[c]/Cf for:"+lfkey);
                    }
                }
                else {
                    // Without BitGenDevice, cwin must equal RefDividerB, or in dbr modes
                    // RefDividerB/3 or /5. Example: WL=400, NP=4 give 100; RefDividerB=500 passes
                    // in mode C5 (500/5) but not in other modes.
                    int synt_div = intattrvalue(lfdev, "RefDividerB", out errx, numtype.POSITIVE);
                    int cwin = initwindow/convtimes;
                    bool look4 = false;
                    if (cwin == synt_div/1) {
                        look4 = true;
                    }
                    else if (dbr) {
                        if ((cwin == synt_div/3)
                         || (cwin == synt_div/5)) {
                            look4 = true;
                        }
                    }
                    if (!look4) {
                        m_verrors.RaiseVfyEvent((XmlNode)m_topnodest["hwc:HardwareSettings"],
                                                eventcode.ERROR, "WL/NP!=RDB/Cf for:"+lfkey);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every opmode named by a configuration must have frequencies computed by chk_frequency; the
    /// first missing one is reported as fatal and ends the whole check.
    /// </summary>
    private void chk_frequency_in_cfg() {
        foreach (DictionaryEntry en in m_conft) {
            XmlNode ux = (XmlNode)en.Value;
            string[] omks = splitkey(attrvalue(ux, "OpModeKey"));
            ArrayList oplf = new ArrayList();
            foreach (string omvl in omks) {
                ArrayList omop = (m_freqopmodevalst[omvl] as ArrayList); 
                if (omop == null){
                    m_verrors.RaiseVfyEvent(ux, eventcode.FATAL, "Convolution parametrs not def. for:"+omvl);
                    return;
                }
                oplf.AddRange(omop);
            }
        }
    }


    /// <summary>
    /// Returns the first ADC module present, preferring hwc:BA83 over hwc:BA88, or null when
    /// neither is registered; verify skips most checks in that case.
    /// </summary>
    private XmlNode GetADC()
    {
        foreach (string moduleID in ADC_modules)
        {
            if (m_topnodest.Contains(moduleID))
                return (XmlNode)m_topnodest[moduleID];
        }
        return null;
    }

    /// <summary>
    /// Convolution mode from the ADC's ConvolutionMode attribute; it decides which of the ID 2 and
    /// ID 3 devices may be active and which LF formulas are checked.
    /// </summary>
    private string m_convmode = "A0";
    /// <summary>
    /// freq;opmode -&gt; ConvDevice_Parameters for device IDs 0 to 3; IDs 0, 2 and 3 feed
    /// chk_freqforulaLF and ID 1 feeds chk_freqforulaHF.
    /// </summary>
    private Hashtable m_convdevh0 = new Hashtable();
    private Hashtable m_convdevh1 = new Hashtable();
    private Hashtable m_convdevh2 = new Hashtable();
    private Hashtable m_convdevh3 = new Hashtable();

    private static string[] ADC_modules = {"hwc:BA83", "hwc:BA88"};

    /// <summary>
    /// Reads the convolution mode and refills the four per-ID tables from each ConvDevice. An
    /// active device with ID 2 is only allowed in C4, C5 or C7, an active ID 3 only in C7, and any
    /// other ID is fatal.
    /// </summary>
    private void chk_convolutions()
    {
        XmlNode adc = GetADC();
        if (adc == null) return;
    
        string cmode = attrvalue(adc, "ConvolutionMode");
        if (cmode != null)
            this.m_convmode = cmode;
    
        m_convdevh0 = new Hashtable();
        m_convdevh1 = new Hashtable();
        m_convdevh2 = new Hashtable();
        m_convdevh3 = new Hashtable();
        XmlNode lhf = findpath((XmlNode)m_topnodest["hwc:HardwareSettings"], "hwc:ConvDevice", true);
        if (lhf == null) {
            m_verrors.RaiseVfyEvent(lhf, eventcode.FATAL, "HardwareSettings should contain hwc:ConvDevice");
            return;
        }
        for (; lhf != null; lhf = lhf.NextSibling) {
            if (lhf.NodeType==XmlNodeType.Element && lhf.Name == "hwc:ConvDevice") {
                bool bad;
                int id = intattrvalue(lhf, "ID", out bad, numtype.NONNEGATIVE);
                for (XmlNode lhfd = findpath(lhf,"hwc:ConvDevice_Parameters", true); lhfd != null; lhfd = lhfd.NextSibling) {
                    if (lhfd.NodeType==XmlNodeType.Element && lhfd.Name == "hwc:ConvDevice_Parameters") {
                        if (id==0) hash_freq_opmodes(lhfd, m_convdevh0);
                        else if (id==1) hash_freq_opmodes(lhfd, m_convdevh1);
                        else if (id==2) {
                            if (m_convmode!="C4"
                                && m_convmode!="C5"
                                && m_convmode!="C7"
                                && boolattrvalue(lhfd, "Active", out bad)) {
                                m_verrors.RaiseVfyEvent(lhfd, eventcode.FATAL, "Wrong ID: "+id+" for mode:"+m_convmode);
                            }
                            // The element is stored even after the mode error, so the frequency
                            // checks still see its keys.
                            hash_freq_opmodes(lhfd, m_convdevh2);
                        }
                        else if (id==3) {
                            if (m_convmode != "C7" && boolattrvalue(lhfd, "Active", out bad)) {
                                m_verrors.RaiseVfyEvent(lhfd, eventcode.FATAL, "Wrong ID: "+id+" for mode:"+m_convmode);
                            }
                            hash_freq_opmodes(lhfd, m_convdevh3);
                        }
                        else {
                            m_verrors.RaiseVfyEvent(lhfd, eventcode.FATAL, "Wrong ID: "+id);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Divider values read by chk_frequency and frequency(): RefDividerA, FSyntDivider, and the
    /// ADC's MinRefDivider and MaxRefDivider bounds.
    /// </summary>
    int m_idiva, m_isyndiv, m_imindiv, m_imaxdiv;
    /// <summary>
    /// Opmode -&gt; ArrayList of frequencies computed by the LF and HF formulas; created in
    /// chk_frequency and read by chk_frequency_in_cfg.
    /// </summary>
    Hashtable m_freqopmodevalst;
    /// <summary>
    /// Set only in frequency(); it enables the RefDividerA range check and lifts the
    /// multiplier-difference rule in chk_HF.
    /// </summary>
    private bool m_is_ba83;
    /// <summary>
    /// Set by frequency() when any top node's element name starts with "cbusmod:RF_"; it enables
    /// chk_HF and the report of missing device parameters in chk_fparam.
    /// </summary>
    private bool m_has_rf;	// HF
    /// <summary>
    /// Reads the crystal frequency and divider bounds from the ADC, checks every CommonParameters
    /// element and registers its keys in m_commpart. It then runs the formula checks for each
    /// convolution device that the mode allows. m_convdevh0..3 must already be filled by
    /// chk_convolutions.
    /// </summary>
    private void chk_frequency()
    {
        XmlNode con = GetADC();
        if (con == null)
            return;
    
        string cmode = attrvalue(con, "ConvolutionMode");
        if (cmode != null)
            this.m_convmode = cmode;
    
        bool bad, bad2;
        m_fcrystal = doubleattrvalue(con, "Fcrystal", out bad, numtype.POSITIVE, false);
        m_imindiv = intattrvalue(con, "MinRefDivider", out bad2, numtype.POSITIVE);
        m_imaxdiv = intattrvalue(con, "MaxRefDivider", out bad, numtype.POSITIVE);
        con = findpath((XmlNode)m_topnodest["hwc:HardwareSettings"],
                       "hwc:CommonParameters", true);
        if (con == null) {
            m_verrors.RaiseVfyEvent(con, eventcode.ERROR, "HardwareSettings should contain hwc:CommonParameters");
            return;
        }
        for(; con!=null; con = con.NextSibling)
        {
            if (con.NodeType==XmlNodeType.Element && con.Name == "hwc:CommonParameters") {
                m_isyndiv = intattrvalue(con, "FSyntDivider", out bad, numtype.POSITIVE);
                // FSyntDivider must lie within [MinRefDivider, MaxRefDivider] inclusive; the check
                // is skipped once a divider or bound could not be read.
                if (!bad2 && (m_isyndiv<m_imindiv || m_isyndiv>m_imaxdiv)) {
                    m_verrors.RaiseVfyEvent((XmlNode)con.Attributes["FSyntDivider"],
                                            eventcode.ERROR, "FSyntDivider not in valid range");
                }
                bad2 |= bad;
                m_idiva = intattrvalue(con, "RefDividerA", out bad, numtype.POSITIVE);
                // RefDividerA must be between 6 and 14 inclusive: 5 and 15 are rejected, but only
                // when m_is_ba83 is set.
                if (!bad && (m_idiva<6 || m_idiva>14)) {
                    if (m_is_ba83) {
                        m_verrors.RaiseVfyEvent((XmlNode)con.Attributes["RefDividerA"],
                                                eventcode.ERROR, "Invalid RefDividerA value: "+m_idiva);
                    }
                }
                hash_freq_opmodes(con, m_commpart);
            }
        }
        // A fresh table for each run, so frequencies computed by an earlier run do not carry over.
        m_freqopmodevalst = new Hashtable();
        chk_freqforulaLF(m_convdevh0);
        // Device 2 is checked only in C4, C5 or C7, and device 3 only in C7, matching the activity
        // rules in chk_convolutions.
        if (cmode == "C4" || cmode == "C5" || cmode == "C7")
            chk_freqforulaLF(m_convdevh2);
        if (cmode == "C7")
            chk_freqforulaLF(m_convdevh3);
        chk_freqforulaHF(m_convdevh1);
    }

    /// <summary>
    /// Detects RF modules, then repeats the CommonParameters checks of chk_frequency and checks the
    /// HF and LF device parameters. Finally chk_fparam reports freq;opmode keys without device
    /// parameters.
    /// </summary>
    private void frequency()
    {
        m_has_rf = false;
        foreach (DictionaryEntry en in m_topnodest) {
            XmlNode mod = en.Value as XmlNode;
            if (mod != null && mod.Name.StartsWith("cbusmod:RF_")) {
                m_has_rf = true;
                break;
            }
        }
        XmlNode con = GetADC();
        if (con == null)
            return;

        bool bad, bad2;
        m_fcrystal = doubleattrvalue(con, "Fcrystal", out bad, numtype.POSITIVE, false);
        m_imindiv = intattrvalue(con, "MinRefDivider", out bad2, numtype.POSITIVE);
        m_imaxdiv = intattrvalue(con, "MaxRefDivider", out bad, numtype.POSITIVE);
        bad2 |= bad;
        // m_is_ba83 is set before the loop so that the RefDividerA range check below applies.
        m_is_ba83 = true;
        for(con=findpath((XmlNode)m_topnodest["hwc:HardwareSettings"],
                          "hwc:CommonParameters", true);
            con!=null; con = con.NextSibling)
        {
            if (con.NodeType==XmlNodeType.Element && con.Name == "hwc:CommonParameters") {
                m_isyndiv = intattrvalue(con, "FSyntDivider", out bad, numtype.POSITIVE);
                if (!bad2 && (m_isyndiv<m_imindiv || m_isyndiv>m_imaxdiv)) {
                    m_verrors.RaiseVfyEvent((XmlNode)con.Attributes["FSyntDivider"],
                                            eventcode.ERROR, "FSyntDivider not in valid range");
                }
                bad2 |= bad;
                m_idiva = intattrvalue(con, "RefDividerA", out bad, numtype.POSITIVE);
                if (!bad && (m_idiva<6 || m_idiva>14)) {
                    if (m_is_ba83) {
                        m_verrors.RaiseVfyEvent((XmlNode)con.Attributes["RefDividerA"],
                                                eventcode.ERROR, "Invalid RefDividerA value: "+m_idiva);
                    }
                }
                hash_freq_opmodes(con, m_commpart);
            }
        }
        if (m_has_rf)
            chk_HF();
        if (m_is_ba83)
            chk_LF();
        else {
            // hwc:LFDevice must not appear for BA88
            XmlNode xn = testpath((XmlNode)m_topnodest["hwc:HardwareSettings"],
                                  "hwc:LFDevice");
            if (xn != null) {
                m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "The device should not contain hwc:LFDevice");
            }
        }
        chk_fparam();
    }

    /// <summary>
    /// s is a composite key such as "FH0;M1"; a missing entry raises an error, sets error and
    /// returns NaN.
    /// </summary>
    private double freqvalue(string s, out bool error) {
        XmlNode xn = (XmlNode)m_freqtype_opmodet[s];
        if (xn != null) return doubleattrvalue(xn, "Value", out error, false);
        m_verrors.RaiseVfyEvent(eventcode.ERROR, "No frequency value defined for: "+s);
        error = true;
        return Double.NaN;
    }

    /// <summary>
    /// Fills m_freqtype_opmodet with every pairing of a Frequency element's FreqTypeKey list and
    /// OpModeKey list. An empty OpModeKey stands for all opmodes. Example: two frequency keys and
    /// three opmodes give six "freq;opmode" entries, all pointing at that element.
    /// </summary>
    private void freq_opmodes() {
        XmlNode ft = findpath((XmlNode)m_topnodest["OperationModes"], "FrequencyGroup", true);
        for (ft=ft.FirstChild; ft!=null; ft=ft.NextSibling) {
            if (ft.NodeType==XmlNodeType.Element && ft.Name == "Frequency") {
                string[] freq = splitkey(attrvalue(ft, "FreqTypeKey"));
                string[] opms = splitkey(attrvalue(ft, "OpModeKey"));
                int n1 = freq.Length;
                int n2 = opms.Length;
                if (n1 <= 0) {
                    m_verrors.RaiseVfyEvent(ft, eventcode.ERROR, "No required FreqTypeKey attribute");
                }
                if (n2 <= 0) {
                    n2 = m_opmodet.Count;
                    opms = new string[n2];
                    int ix = 0;
                    foreach (DictionaryEntry en in m_opmodet) {
                        opms[ix++] = (string) en.Key;
                    }
                }
                for (int ix=0; ix<n1; ++ix) {
                    for (int iy=0; iy<n2; ++iy) {
                        string s = freq[ix]+";"+opms[iy];
                        // For a duplicate pairing the first element keeps the entry and the later
                        // one is reported.
                        if (m_freqtype_opmodet.Contains(s)) {
                            m_verrors.RaiseVfyEvent(ft, eventcode.ERROR, "Duplicate freqkey+opmode found: "+s);
                        }
                        else {
                            m_freqtype_opmodet.Add(s, ft);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stores in ht the freq;opmode pairs of an element, with an empty key list standing for every
    /// frequency type or every opmode. Pairs missing from m_freqtype_opmodet are silently skipped,
    /// so freq_opmodes must run first. Non-element nodes are ignored.
    /// </summary>
    private void hash_freq_opmodes(XmlNode xn, Hashtable ht) {
        if (xn.NodeType == XmlNodeType.Element) {
            string[] freq = splitkey(attrvalue(xn, "FreqTypeKey"));
            string[] opms = splitkey(attrvalue(xn, "OpModeKey"));
            int n1 = (freq == null) ? 0 : freq.Length;
            int n2 = (opms == null) ? 0 : opms.Length;
            if (n1 <= 0) {
                n1 = m_freqtypet.Count;
                freq = new string[n1];
                int ix = 0;
                foreach (DictionaryEntry en in m_freqtypet) {
                    freq[ix++] = (string) en.Key;
                }
            }
            if (n2 <= 0) {
                n2 = m_opmodet.Count;
                opms = new string[n2];
                int ix = 0;
                foreach (DictionaryEntry en in m_opmodet) {
                    opms[ix++] = (string) en.Key;
                }
            }
            for (int ix=0; ix<n1; ++ix) {
                for (int iy=0; iy<n2; ++iy) {
                    string s = freq[ix]+";"+opms[iy];
                    if (ht.Contains(s)) {
                        m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Duplicate freqkey+opmode found: "+s);
                    }
                    else if (m_freqtype_opmodet.Contains(s)) {
                        ht.Add(s, xn);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Opmode-only version of hash_freq_opmodes: an empty OpModeKey means all opmodes, unknown
    /// opmodes are skipped, and duplicates within ht are reported.
    /// </summary>
    private void hash_opmodes(XmlNode xn, Hashtable ht) {
        if (xn.NodeType == XmlNodeType.Element) {
            string[] opms = splitkey(attrvalue(xn, "OpModeKey"));
            int n2 = (opms == null) ? 0 : opms.Length;
            if (n2 <= 0) {
                n2 = m_opmodet.Count;
                opms = new string[n2];
                int ix = 0;
                foreach (DictionaryEntry en in m_opmodet) {
                    opms[ix++] = (string) en.Key;
                }
            }
            for (int iy=0; iy<n2; ++iy) {
                string s = opms[iy];
                if (ht.Contains(s)) {
                    m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Duplicate opmode found: "+s);
                }
                else if (m_opmodet.Contains(s)) {
                    ht.Add(s, xn);
                }
            }
        }
    }

    /// <summary>
    /// Like hash_freq_opmodes but fills and returns a new table; a missing FreqTypeKey is reported
    /// yet still expands to all frequency types, and keys outside the five known ones are rejected
    /// before pairing.
    /// </summary>
    private Hashtable ht_freq_opmodes(XmlNode xn) {
        Hashtable res = new Hashtable();
        if (xn.NodeType == XmlNodeType.Element) {
            string[] freq = splitkey(attrvalue(xn, "FreqTypeKey"));
            string[] opms = splitkey(attrvalue(xn, "OpModeKey"));
            int n1 = (freq == null) ? 0 : freq.Length, n2 = (opms == null) ? 0 : opms.Length;
            if (n1 <= 0) {
                m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "No required FreqTypeKey attribute");
            }
            if (n1 <= 0) {
                n1 = m_freqtypet.Count;
                freq = new string[n1];
                int wx = 0;
                foreach (DictionaryEntry en in m_freqtypet) {
                    freq[wx++] = (string) en.Key;
                }
            }
            if (n2 <= 0) {
                n2 = m_opmodet.Count;
                opms = new string[n2];
                int wx = 0;
                foreach (DictionaryEntry en in m_opmodet) {
                    opms[wx++] = (string) en.Key;
                }
            }
            for (int ix=0; ix<n1; ++ix) {
                if (Freqkeys.Contains(freq[ix])) {
                    for (int iy=0; iy<n2; ++iy) {
                        string s = freq[ix]+";"+opms[iy];
                        if (res.Contains(s)) {
                            m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Duplicate freqkey+opmode found: "+s);
                        }
                        else if (m_freqtype_opmodet.Contains(s)) {
                            res.Add(s, xn);
                        }
                    }
                }
                else {
                    m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Illegal FreqTypeKey: "+freq[ix]);
                }
            }
        }
        return res;
    }

    /// <summary>
    /// Any exception while locating HVCorrectionPC becomes a warning and ends the check; otherwise
    /// opmode coverage of its hwc:Parameters children is checked, as in cbus_params.
    /// </summary>
    private void hvcorrecion() {
        Hashtable hhvx = new Hashtable();
        XmlNode con;
        try {
            con = findpath((XmlNode)m_topnodest["hwc:FunctionalConfiguration"], "hwc:HVCorrectionPC", true);
        } catch {
            m_verrors.RaiseVfyEvent(eventcode.WARNING, "HVCorrectionPC is not defined");
            return;
        }
        for (con=con.FirstChild; con!=null; con=con.NextSibling)
            if (con.NodeType==XmlNodeType.Element && con.Name == "hwc:Parameters")
                hash_opmodes(con, hhvx);
        if (hhvx.Count > 0 && hhvx.Count != m_opmodet.Count) {
            foreach (DictionaryEntry en in m_opmodet) {
                if (!hhvx.Contains(en.Key)) {
                    m_verrors.RaiseVfyEvent(eventcode.MINOR_ERROR, "HV correction is not defined for operation mode "+en.Key);
                }
            }
        }
    }

    /// <summary>
    /// Tables keyed by: ambiguity type, CBUS parameter name, ConfKey, freq;opmode for
    /// CommonParameters, freq;opmode for device parameters, FreqTypeKey and OpModeKey. All except
    /// m_conft are created in inittables; m_conft is created in configuration().
    /// </summary>
    Hashtable m_ambt, m_cbust, m_conft, m_commpart, m_dev_oft, m_freqtypet, m_opmodet;
    /// <summary>
    /// Composite "freq;opmode" key -&gt; the Frequency element defining it; filled by freq_opmodes
    /// and used to filter every other freq;opmode table.
    /// </summary>
    public Hashtable m_freqtype_opmodet;
    /// <summary>
    /// Recreates the tables, finds the deflection system type, and registers extra top nodes under
    /// prefixes: "cbusmod:"+MODULE_ID for CBUS modules, "proc:"+element name for their processors,
    /// and "corrgrp:"+name for correction groups.
    /// </summary>
    protected override void inittables()
    {
        m_ambt = new Hashtable();
        m_cbust = new Hashtable();
        m_dev_oft = new Hashtable();
        m_freqtypet = new Hashtable();
        // m_topnodest is recreated here before ExtractCommonTopNodes runs, so nodes from a
        // previous run are dropped.
        m_topnodest = new Hashtable();
        m_freqtype_opmodet = new Hashtable();
        m_opmodet = new Hashtable();
        m_commpart = new Hashtable();
        XmlNode tnode = ExtractCommonTopNodes();

        m_deflection = CheckDeflectionSystemType(tnode);

        if (m_deflection == DEFLECTIONSYSTEM.UNDEF)
        {
            m_verrors.RaiseVfyEvent(tnode, eventcode.MINOR_ERROR,
                "Deflection system type not defined");
        }

        tnode = findpath((XmlNode)m_topnodest["hwc:HardwareConfiguration"], "hwc:CBUS_Configuration", true);
        for (tnode=tnode.FirstChild; tnode!=null; tnode=tnode.NextSibling)
            if (tnode.NodeType==XmlNodeType.Element && tnode.Name=="hwc:CBUSModule") {
                if (tnode.Attributes["MODULE_ID"] != null)
                    m_topnodest.Add("cbusmod:" + tnode.Attributes["MODULE_ID"].Value, tnode);
                XmlNode xn = findpath(tnode, "hwc:Processors", true);
                xn = xn.FirstChild;
                for (;xn!=null;xn=xn.NextSibling){
                    if (xn.NodeType==XmlNodeType.Element)
                        m_topnodest.Add("proc:"+xn.Name, xn);
                }
            }

        tnode = m_topnodest["corr:Corrections"] as XmlNode;
        if (tnode == null) {
            return;
        }
        tnode = tnode.FirstChild;
        for (;tnode!=null;tnode=tnode.NextSibling)
        {
            // Only element children whose names end in "Group" are registered; this is the
            // registration that the correction checks look up.
            if (tnode.NodeType!=XmlNodeType.Element || !tnode.Name.EndsWith("Group"))
                continue;
            m_topnodest.Add("corrgrp:"+tnode.Name, tnode);
        }
    }

    /// <summary>
    /// Key check delegate for chk_keylist; htcheck tests the key against the OpModeKey table.
    /// </summary>
    private bool opmcheck(string s) {
        return htcheck(s, m_opmodet);
    }

    /// <summary>
    /// Fills m_opmodet by OpModeKey from the non-comment children of OpModes; most other tables
    /// expand an empty OpModeKey to this set, so it must be filled first.
    /// </summary>
    private void opmodes() {
        XmlNode op = findpath((XmlNode)m_topnodest["OperationModes"], "OpModes", true);
        for (op=op.FirstChild; op!=null; op=op.NextSibling)
            if (op.NodeType != XmlNodeType.Comment)
                hashadd(op, "OpMode", "OpModeKey", m_opmodet);
    }
    #region Deflection(Sphere, OEM)
    /// <summary>
    /// Checks that the deflection system found in inittables has a non-empty correction group.
    /// SPHERICAL and OEMDeflectionA both look up the same SphericalDeflectionSystemGroup key, and
    /// any other type gets only an INFO event.
    /// </summary>
    protected void cdeflection()
    {
        switch (m_deflection)
        {
            case DEFLECTIONSYSTEM.None:
                return;
            case DEFLECTIONSYSTEM.SPHERICAL:
                XmlNode sgroup = (XmlNode)m_topnodest["corrgrp:corr:SphericalDeflectionSystemGroup"];
                if (sgroup == null)
                {
                    m_verrors.RaiseVfyEvent((XmlNode)m_topnodest["corr:Corrections"], eventcode.WARNING, "No corrections for deflection system: '" + m_deflection + "'");
                    return;
                }
                if (! sgroup.HasChildNodes)
                {
                    m_verrors.RaiseVfyEvent(sgroup, eventcode.WARNING, "No corrections in the node: " + sgroup.Name);
                    return;
                }
                break;
            case DEFLECTIONSYSTEM.OEMDeflectionA:
                XmlNode ogroup = (XmlNode)m_topnodest["corrgrp:corr:SphericalDeflectionSystemGroup"];
                if (ogroup == null)
                {
                    m_verrors.RaiseVfyEvent((XmlNode)m_topnodest["corr:Corrections"], eventcode.WARNING, "No corrections for deflection system: '" + m_deflection + "'");
                    return;
                }
                if (! ogroup.HasChildNodes)
                {
                    m_verrors.RaiseVfyEvent(ogroup, eventcode.WARNING, "No corrections in the node: " + ogroup.Name);
                    return;
                }
                break;
            default:
                m_verrors.RaiseVfyEvent(eventcode.INFO, "Corrections for unknown deflection system not checked");
                return;
        }

    }
    #endregion
    /// <summary>
    /// The order matters: opmodes and frequency types come before the combination table, which
    /// every freq;opmode check filters against. chk_convolutions fills the device tables and the
    /// mode before chk_frequency uses them. Configurations and computed frequencies must exist
    /// before chk_frequency_in_cfg, and deflection and finalisation run even when no ADC module is
    /// present.
    /// </summary>
    public override void verify()
    {
        inittables();

        if (GetADC() != null){
            opmodes();
            freqtypes();
            freq_opmodes();
            chk_freq4opmode();
            chk_keylist("OpModeKey", m_doc, new rprverifyBase.keycheck(opmcheck));
            chk_keylist("FreqTypeKey", m_doc, new rprverifyBase.keycheck(freqcheck));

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
    /// True means invalid: only 1, 2, 4 and 8 are accepted, so 3 or 16 are rejected.
    /// </summary>
    private bool bad_divk(int k) {
        return !(k==1 || k==2 || k==4 || k==8);
    }

    /// <summary>
    /// Two frequencies count as close when f0/f1 lies in [0.67, 1.5]; for example 100/110 is about
    /// 0.91 (close) and 100/200 = 0.5 (not). Returns true when a problem was reported.
    /// </summary>
    private bool chk_freq_close(double f0, double f1, string amb) {
        try {
            f0 /= f1;
            if (f0<0.67 || f0>1.5) {
                m_verrors.RaiseVfyEvent(m_err_node, eventcode.ERROR,
                    "Frequencies are not close for "+amb+": "+f0+" and "+f1);
                return true;
            }
        } catch (Exception ex) {
            m_verrors.RaiseVfyEvent(m_err_node, eventcode.SEVERE,
                    "Frequency closeness "+f0+" and "+f1+" for "+amb+": "+ex.Message);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Compares every pair once and stops at the first equal pair, returning true; the callers in
    /// chk_cfg then skip their ratio checks.
    /// </summary>
    private bool chk_freq_set(double[] f) {
        try {
            int l = f.Length;
            for (int ix=0; ix<l; ++ix) {
                for (int iy=ix+1; iy<l; ++iy) {
                    if (!cmp_freq(f[ix], f[iy])) {
                        m_verrors.RaiseVfyEvent(m_err_node, eventcode.ERROR,
                            "Equal frequencies found in configuration");
                        return true;
                    }
                }
            }
        } catch (Exception ex) {
            m_verrors.RaiseVfyEvent(m_err_node, eventcode.SEVERE,
                "Frequency set: "+ex.Message);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true when f0/f1 is not an integer within a relative tolerance of 1e-4. Example:
    /// 15.0004 deviates by about 2.7e-5 relative and counts as integer, while 15.5 does not.
    /// </summary>
    private bool chk_int_freq_ratio(double f0, double f1) {
        try {
            double fx = f0/f1;
            return Math.Abs((fx - Math.Round(fx))/fx) >= 0.0001;
        } catch (Exception ex) {
            m_verrors.RaiseVfyEvent(m_err_node, eventcode.SEVERE,
                "Frequency ratio: "+ex.Message);
        }
        return true;
    }

    /// <summary>
    /// Same test as the two-argument overload, but it reports the named ratio against m_err_node;
    /// true means the ratio was rejected or could not be computed.
    /// </summary>
    private bool chk_int_freq_ratio(double f0, double f1, string name, string amb) {
        try {
            double fx = f0/f1;
            if (Math.Abs((fx - Math.Round(fx))/fx) >= 0.0001) {
                m_verrors.RaiseVfyEvent(m_err_node, eventcode.ERROR,
                    "Ratio '"+name+"' must be integer for AmbTypeKey "+amb);
                return true;
            }
            return false;
        } catch (Exception ex) {
            m_verrors.RaiseVfyEvent(m_err_node, eventcode.SEVERE,
                "Frequency ratio: '"+name+"', AmbTypeKey="+amb+". "+ex.Message);
        }
        return true;
    }

    /// <summary>
    /// Slot patterns for chk_freq_amb_keys in the order FL, FH0, FH1: here FL is required and both
    /// high keys are forbidden.
    /// </summary>
    private static string[] f_lnn = new String[] {"FL", null, null};
    /// <summary>
    /// Only FH0 is required; FL and FH1 are forbidden.
    /// </summary>
    private static string[] f_n0n = new String[] {null, "FH0", null};
    /// <summary>
    /// Only FH1 is required; FL and FH0 are forbidden.
    /// </summary>
    private static string[] f_nn1 = new String[] {null, null, "FH1"};
    /// <summary>
    /// FL and FH0 are required; FH1 is forbidden.
    /// </summary>
    private static string[] f_l0n = new String[] {"FL", "FH0", null};
    /// <summary>
    /// FL and FH1 are required; FH0 is forbidden.
    /// </summary>
    private static string[] f_ln1 = new String[] {"FL", null, "FH1"};
    /// <summary>
    /// All three keys are required; chk_freq_amb_keys also takes the key name for each slot from
    /// this array.
    /// </summary>
    private static string[] f_l01 = new String[] {"FL", "FH0", "FH1"};
}//--end <rprverify class>

}//--end <zendenix.verify namespace>
