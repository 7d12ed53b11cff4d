/*
 * Keeps every functional block keyed by its Id, and optionally by configuration path and by role.
 * It initializes blocks in InitOrder order and forwards scan hooks to the enabled ones. Blocks are
 * added first. After that come InitializeSoftwareParameters and InitializeHardware, and later
 * PrepareForScan, OnScanStart and OnScanEnd. ErrHandler must be assigned before a role conflict or
 * initialization failure can occur, or reporting it throws NullReferenceException.
 */
using System;
using System.Collections;

using melvania.lib.HWEnv;

namespace melvania.sc.ScanLib
{
	/// <summary>
	/// A container for all Functional Blocks.
	/// In particular it knows about Roles. 
	/// </summary>
	public class FunctionalBlocksManager
	{
        /// <summary>
        /// Maps a configuration path to its block; only the path overload of AddFunctionalBlock
        /// fills it.
        /// </summary>
        protected Hashtable m_Paths = new Hashtable();
        protected Hashtable m_FunctionalBlocks;
        protected Hashtable Roles;

        public IErrorHandlingInteface ErrHandler;

        const string cstrPrefix = "HardwareConfiguration/CBUS_Configuration/";
        /// <summary>
        /// Next order handed to a block left at the default. For example, the first two such blocks
        /// get 1000 and 1001.
        /// </summary>
        private int ArbitraryOrderMax = 1000;
        public FunctionalBlocksManager()
        {
            m_FunctionalBlocks = new Hashtable();
            Roles = new Hashtable();
        }
        public void AddFunctionalBlock(FunctionalBlock _fb)
        {
             // A default InitOrder of 1000 is replaced by the next free number from 1000 upward,
             // as for blocks added with a role.
             if (_fb.InitOrder == 1000)
             {
                 _fb.InitOrder = ArbitraryOrderMax;
                 ArbitraryOrderMax++;
             }
             // A duplicate Id makes Hashtable.Add throw. The order number has already been
             // consumed by then.
             m_FunctionalBlocks.Add(_fb.Id, _fb);
        }

        public void AddFunctionalBlock(string path, FunctionalBlock _fb)
        {
            // The path is registered first, so a duplicate Id thrown afterwards leaves the path
            // entry in place.
            m_Paths.Add(path, _fb);
            AddFunctionalBlock(_fb);
        }

        public void AddFunctionalBlock(FBRole role, FunctionalBlock _fb)
        {
            if (_fb.InitOrder == 1000) 
            {
                _fb.InitOrder = ArbitraryOrderMax;
                ArbitraryOrderMax++;
            }
            m_FunctionalBlocks.Add(_fb.Id, _fb);
            // NullRole blocks never enter Roles. On a conflict the new block is still stored by Id
            // with its Role set, but Roles keeps the first block and the error is reported, not
            // thrown.
            if (role != FBRole.NullRole)
            {    
                 _fb.Role = role;
                 if (Roles.Contains(role)) {
                    ErrHandler.NotifyError(String.Format("Conficting role {0} assignment: {1}",role,_fb.name()),
                        ErrorLevel.Error,ErrorLocation.ParameterFile);
                    return;
                 }    
                 Roles.Add(role,_fb);
            }
        }

        public ICollection AllBlocks
        {
            get {return m_FunctionalBlocks.Values;}
        }
        public FunctionalBlock this[FBRole role]
        {
            get
            {
                // An unassigned role yields null instead of throwing.
                if (Roles.ContainsKey(role)) return (FunctionalBlock) Roles[role];
                return null;
            }
        }
        public  void InitializeSoftwareParameters()
        {
            IDictionaryEnumerator en = m_FunctionalBlocks.GetEnumerator();
            while (en.MoveNext())
            {
                ((FunctionalBlock)en.Value).InitializeSoftwareParameters();
            }
        }
        public bool InitializeHardware()
        {
            bool bAllOk = true;
            FBOrderComparer fbComparer = new FBOrderComparer();
            // The SortedList is keyed by InitOrder, so two blocks with the same order make
            // SortedList.Add throw ArgumentException. Only the 1000 default is made unique
            // automatically.
            SortedList ordered = new SortedList(m_FunctionalBlocks.Count);

            IDictionaryEnumerator en = m_FunctionalBlocks.GetEnumerator();
            FunctionalBlock fb;

            while (en.MoveNext())
            {
                fb = (FunctionalBlock) en.Value;
                ordered.Add(fb.InitOrder,fb);
            }
            en = ordered.GetEnumerator();
            // The first pass only logs the planned order; the second pass does the work.
            while (en.MoveNext())
            {
                fb = (FunctionalBlock)en.Value;
                HWEnv.WriteLine("Initializing {0} order {1}", fb.name(), fb.InitOrder);
            }
            en = ordered.GetEnumerator();
            while (en.MoveNext())
            {
                fb = (FunctionalBlock)en.Value;
                HWEnv.WriteLine("Initializing {0} order {1}", fb.name(), fb.InitOrder);
                // Disabled blocks and blocks without hardware are skipped. A missing block is only
                // logged and does not make the result false.
                if (fb.FBlockEnabled)
                {
                    if (fb.CheckHardwarePresence())
                    {
                        try
                        {
                            melvania.lib.Gen.Env.WriteLine("Will Initialize FBLOCK {0} / {1}", fb.Role, fb.name());
                            // In emulation, only blocks with InitInEmulationMode set are
                            // initialized.
                            if (!HWDebugging.EmulationMode || fb.InitInEmulationMode) fb.InitializeHardware();
                        }
                        catch (Exception e)
                        {
                            // A failing block is reported, then disabled so later scan hooks skip
                            // it. Initialization of the remaining blocks continues.
                            bAllOk = false;
                            ErrHandler.NotifyError("Initialization failed: " + fb.name(), e,
                                ErrorLevel.Error, ErrorLocation.Hardware);
                            melvania.lib.Gen.Env.WriteLine(e.StackTrace);
                            fb.FBlockEnabled = false;
                            melvania.lib.Gen.Env.WriteLine("Failed Functional block disabled: {0}", fb.name());
                        }
                    }
                    else
                    {
                        melvania.lib.Gen.Env.WriteLine("FBLock not available FBLOCK {0} / {1}", fb.Role, fb.name());
                    }
                }
            }
            return bAllOk;
        }
        public void ListRolesPresence()
        {
            ListRolePresence(FBRole.Laser);
            ListRolePresence(FBRole.Signal);
            ListRolePresence(FBRole.Heterodyne);
            ListRolePresence(FBRole.Freq);
            ListRolePresence(FBRole.LaserShutter);
            ListRolePresence(FBRole.ReceiverShutter);
            ListRolePresence(FBRole.LaserShutter);
            ListRolePresence(FBRole.HV);
            ListRolePresence(FBRole.HV_Correction);
            ListRolePresence(FBRole.IFGainSignal);
            ListRolePresence(FBRole.LaserTemperatureSensor);
            ListRolePresence(FBRole.ReceiverTemperatureSensor);
            ListRolePresence(FBRole.RFTemperatureSensor);
            ListRolePresence(FBRole.MirrorAxis);
            ListRolePresence(FBRole.PanAxis);
            ListRolePresence(FBRole.RFAttenuator);
        }
        /// <summary>
        /// Logs a role only when it is unassigned or its block is disabled; enabled roles produce
        /// no output.
        /// </summary>
        public void ListRolePresence(FBRole role)
        {
            if (!Roles.Contains(role)) {
                melvania.lib.Gen.Env.WriteLine("Role is not assigned: {0}",role);
                return;
            }
            FunctionalBlock fb = (FunctionalBlock)Roles[role];
            if (!fb.FBlockEnabled)
            {
                melvania.lib.Gen.Env.WriteLine("Role {0} block is disabled", role);
            }
        }

        public void ListFunctionalBlocks()
        {
            IDictionaryEnumerator en = m_FunctionalBlocks.GetEnumerator();
            while (en.MoveNext())
            {
                melvania.lib.Gen.Env.WriteLine(en.Key.ToString());
            }
        }
        public void OnScanStart()
        {
            IDictionaryEnumerator en = m_FunctionalBlocks.GetEnumerator();
            while (en.MoveNext())
            {
                FunctionalBlock fb = (FunctionalBlock)en.Value;
                if (fb.FBlockEnabled) fb.OnScanStart();
            }
        }
        public void OnScanEnd()
        {
            IDictionaryEnumerator en = m_FunctionalBlocks.GetEnumerator();
            while (en.MoveNext())
            {
                FunctionalBlock fb = (FunctionalBlock)en.Value;
                if (fb.FBlockEnabled) fb.OnScanEnd();
            }
        }

        public TimeStamp PrepareForScan()
        {
            IDictionaryEnumerator en = m_FunctionalBlocks.GetEnumerator();
            TimeStamp ts = new TimeStamp(0);
            while (en.MoveNext())
            {
                FunctionalBlock fb = (FunctionalBlock)en.Value;
                // Disabled blocks are skipped. Each enabled block's result is passed to ts.Max,
                // starting from TimeStamp(0).
                if (fb.FBlockEnabled) ts.Max(fb.PrepareForScan());
            }
            return ts;
        }
        /// <summary>
        /// Tolerates null. The block's returned timestamp is discarded.
        /// </summary>
        public void PrepareBlock(FunctionalBlock fb)
        {
            if (fb != null && fb.FBlockEnabled)
                fb.PrepareForScan();
        }

        private class FBOrderComparer : IComparer
        {
            int IComparer.Compare(object x, object y)
            {
                FunctionalBlock cx = (FunctionalBlock)x;
                FunctionalBlock cy = (FunctionalBlock)y;
                // CaseInsensitiveComparer falls back to the default comparison for non-strings, so
                // this compares the integer InitOrder values.
                return new System.Collections.CaseInsensitiveComparer().Compare(cx.InitOrder, cy.InitOrder);
            }
        }
    }
}
