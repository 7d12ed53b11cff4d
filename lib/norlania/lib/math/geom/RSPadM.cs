/*
 * Keeps named grids, called beds, over one GridRect: bit masks in one dictionary and numeric Mem
 * arrays in another, found by name. Beds created by the AddBed methods are sized to the grid's NX
 * × NY, while beds passed in directly are stored as given. Save writes a tagged binary record of
 * the grid, each mask by name, then each array by name with a type code and its data. LoadIn and
 * FromStream read that same order back and replace all beds. Copies and Scale get new dictionaries
 * but share the same Mem arrays.
 */
using System;
using System.Collections.Generic;
using norlania.lib.math;
using System.IO;
using norlania.lib.math.io;

namespace norlania.lib.math.geom
{
    /// <summary>
    /// Structure represents single or multi-layered rectangular pad.
    /// Each pad is characterized with a grid rectangle, a collection of bit masks and a collection of arrays.
    /// </summary>
    public class RSPadM
    {
        /// <summary>
        /// Turned by IO.IOTag into the int that starts every saved pad; LoadIn rejects a stream
        /// whose first int differs.
        /// </summary>
        private const string IO_Tag = "RSPM";
        private GridRect m_gr;
        private Dictionary<string, Mem> m_arr;
        /// <summary>
        /// One name may exist in both dictionaries, since each Add method checks only its own;
        /// HasBed and RemoveBed look in both.
        /// </summary>
        private Dictionary<string, BitMask> m_bitmask;
        
        /// <summary>
        /// 
        /// </summary>
        public List<string> BitMasks
        {
            get
            {
                // Returns a new sorted list of names; changing it does not add or remove beds.
                List<string> ltxt = new List<string>();
                foreach (String txt in m_bitmask.Keys)
                {
                    ltxt.Add(txt);
                }
                ltxt.Sort();
                return ltxt;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public List<string> Arrays
        {
            get
            {
                List<string> ltxt = new List<string>();
                foreach (String txt in m_arr.Keys)
                {
                    ltxt.Add(txt);
                }
                ltxt.Sort();
                return ltxt;
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        public GridRect Grid
        {
            get
            {
                return m_gr;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public int NX
        {
            get
            {
                return this.m_gr.NX;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public int NY
        {
            get
            {
                return this.m_gr.NY;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="name"></param>
        public void RemoveBed(string name)
        {
            // Missing names are ignored, and a name present in both dictionaries is removed from
            // both.
            if (m_arr.ContainsKey(name))
            {
                m_arr.Remove(name);
            }
            if (m_bitmask.ContainsKey(name))
            {
                m_bitmask.Remove(name);
            }
        }

        /// <summary>
        /// Check whether bed is bit mask.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool BedIsBitMask(string name)
        {
            return m_bitmask.ContainsKey(name);
        }

        /// <summary>
        /// Check if bed exists.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool HasBed(string name)
        {
            return m_arr.ContainsKey(name) || m_bitmask.ContainsKey(name);
        }


        /// <summary>
        /// Retrieve arrays by name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Mem GetBedArray(string name)
        {
            // Null for a missing name, and also for a name that exists only as a bit mask.
            if (!m_arr.ContainsKey(name))
            {
                return null;
            }
            return m_arr[name];
        }
        
        /// <summary>
        /// Retrieve bit mask by name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public BitMask GetBedBitMask(string name)
        {
            if (!m_bitmask.ContainsKey(name))
            {
                return null;
            }
            return m_bitmask[name];
        }

        /// <summary>
        /// Add bit mask
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public BitMask AddBedB(string name)
        {
            BitMask bm = new BitMask(m_gr.NX, m_gr.NY);
            // Dictionary.Add throws ArgumentException if the name is already a bit mask; the same
            // name as an array bed is allowed.
            m_bitmask.Add(name, bm);
            return bm;
        }

        /// <summary>
        /// Add bit mask directly
        /// </summary>
        /// <param name="name"></param>
        /// <param name="msk"></param>
        public void AddBedB(string name, BitMask msk)
        {
            // The mask is stored as passed, with no check of its size against the grid.
            m_bitmask.Add(name, msk);
        }

        /// <summary>
        /// Add short bed.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public MemS AddBedS(string name)
        {
            // Each new array is NX × NY of the current grid, zero-filled by its Alloc, and a
            // duplicate array name throws ArgumentException.
            MemS ms = new MemS(m_gr.NX, m_gr.NY);
            m_arr.Add(name, ms);
            return ms;
        }

        /// <summary>
        /// Add int bed.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public MemI AddBedI(string name)
        {
            MemI ms = new MemI(m_gr.NX, m_gr.NY);
            m_arr.Add(name, ms);
            return ms;
        }

        /// <summary>
        /// Add float bed.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public MemF AddBedF(string name)
        {
            MemF ms = new MemF(m_gr.NX, m_gr.NY);
            m_arr.Add(name, ms);
            return ms;
        }

        /// <summary>
        /// Add array bed directly
        /// </summary>
        /// <param name="name"></param>
        /// <param name="arr"></param>
        public void AddBedA(string name, Mem arr)
        {
            // Stored as passed; Save still writes NX × NY elements from it, and only MemI, MemS
            // and MemF arrays are saved with their data.
            m_arr.Add(name, arr);
        }
        
        private RSPadM()
        {
            // m_gr stays null here; FromStream relies on LoadIn setting the grid before NX or NY
            // are read.
            m_arr = new Dictionary<string, Mem>();
            m_bitmask = new Dictionary<string, BitMask>();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="gr"></param>
        public RSPadM(GridRect gr)
            : this()
        {
            m_gr = gr;
        }
        
        /// <summary>
        /// Creates copy of object.
        /// </summary>
        /// <param name="rsp"></param>
        public RSPadM(RSPadM rsp) : this(rsp.Grid)
        {
            // New dictionaries holding the same Mem objects: adding or removing beds on the copy
            // leaves rsp alone, but writing into an array changes both pads.
            this.m_arr = new Dictionary<string, Mem>(rsp.m_arr);
            this.m_bitmask = new Dictionary<string, BitMask>(rsp.m_bitmask);
        }
        

        /// <summary>
        /// Scale pad.
        /// </summary>
        /// <param name="_cf">cf</param>
        /// <returns>new Pad</returns>
        public RSPadM Scale(double _cf)
        {
            RSPadM rsp = new RSPadM(this);
            // Only the grid is replaced, by the result of m_gr.Scale(_cf); the beds keep their
            // element counts and stay shared with this pad.
            rsp.m_gr = rsp.m_gr.Scale(_cf);
            return rsp;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="_bw"></param>
        public void Save(BinaryWriter _bw)
        {
            // Order is tag, grid, mask count, each name and mask, array count, then each name,
            // type code and data; LoadIn reads exactly this order, and names use BinaryWriter's
            // length-prefixed strings.
            _bw.Write(IO.IOTag(IO_Tag));

            // grid;
            this.m_gr.Save(_bw);

            // bitmask 
            _bw.Write(m_bitmask.Count);
            foreach (KeyValuePair<String, BitMask> kvp in m_bitmask)
            {
                _bw.Write(kvp.Key);
                kvp.Value.Save(_bw);
            }

            // bed arrays
            _bw.Write(m_arr.Count);
            foreach (KeyValuePair<String, Mem> kvp in m_arr)
            {
                _bw.Write(kvp.Key);
                Mem mem = kvp.Value;

                // The element count comes from the grid, not from the array, so each saved array
                // is read for NX × NY values.
                int cnt = NX * NY;
                // The int type code selects the reader in LoadIn: 'I' and 'S' go through
                // MFIO.CprWrite32 or CprWrite16, and 'F' is raw floats. Any other Mem type, such
                // as MemB or MemUS, gets ' ' and no data, so LoadIn's switch skips it and such
                // arrays are gone after reloading.
                if (mem is MemI)
                {
                    _bw.Write((int)'I');
                    MFIO.CprWrite32(_bw, (MemI)mem, cnt);
                }
                else if (mem is MemS)
                {
                    _bw.Write((int)'S');
                    MFIO.CprWrite16(_bw, (MemS)mem, cnt);
                }
                else if (mem is MemF)
                {
                    _bw.Write((int)'F');
                    MemF memF = (MemF)mem;
                    for (int i = 0; i < cnt; i++)
                    {
                        // Floats are written raw, four bytes each, in linear index order.
                        _bw.Write((float)memF[i]);
                    }
                }
                else
                {
                    // not supported type
                    _bw.Write((int)' ');
                }
            } // EO foreach arr;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="_br"></param>
        /// <returns></returns>
        public static RSPadM FromStream(BinaryReader _br)
        {
            // Null when the tag does not match or an integer array reads short.
            RSPadM rsp = new RSPadM();
            if (!rsp.LoadIn(_br))
            {
                return null;
            }
            return rsp;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="_br"></param>
        /// <returns></returns>
        public bool LoadIn(BinaryReader _br)
        {
            int tag = _br.ReadInt32();
            // The tag int is consumed even on a mismatch; false then returns before any field
            // changes.
            if (tag != IO.IOTag(IO_Tag))
            {
                return false;
            }
            // grid;
            m_gr = new GridRect(0, 1, 1, 0, 1, 1);
            // The placeholder grid is filled by LoadIn; NX and NY come from it, so arrlen below
            // must be computed only after this.
            m_gr.LoadIn(_br);

            // Existing beds are discarded, not merged with the loaded ones.
            m_arr = new Dictionary<string, Mem>();
            m_bitmask = new Dictionary<string, BitMask>();

            // bitmask 
            int cnt = _br.ReadInt32();
            while (--cnt >= 0)
            {
                string name = _br.ReadString();
                // A 1×1 placeholder whose size and bits come from its own LoadIn.
                BitMask bm = new BitMask(1, 1);
                bm.LoadIn(_br);
                m_bitmask.Add(name, bm);
            }

            // arrays
            cnt = _br.ReadInt32();
            int arrlen = NX * NY;
            while (--cnt >= 0)
            {
                String arrName = _br.ReadString();
                int arrDataType = _br.ReadInt32();
                int c5 = arrDataType;
                // An unknown type code, such as the ' ' written for unsupported arrays, matches no
                // case, so nothing is read and the entry is skipped.
                switch (c5)
                {
                    case (int)'I':
                        {
                            MemI memI = new MemI(NX, NY);
                            // A short read returns false, leaving the pad with the new grid and
                            // only the beds read so far.
                            if (MFIO.CprRead32(_br, memI, arrlen) != arrlen)
                            {
                                return false;
                            }
                            // A duplicate array name in the stream makes Dictionary.Add throw
                            // ArgumentException.
                            m_arr.Add(arrName, memI);
                            break;
                        }
                    case (int)'S':
                        {
                            MemS memS = new MemS(NX, NY);
                            if (MFIO.CprRead16(_br, memS, arrlen) != arrlen)
                            {
                                return false;
                            }
                            m_arr.Add(arrName, memS);
                            break;
                        }
                    case (int)'F':
                        {
                            MemF memF = new MemF(NX, NY);
                            for (int i = 0; i < arrlen; i++)
                            {
                                // A truncated stream makes ReadSingle throw EndOfStreamException
                                // instead of returning false.
                                memF[i] = _br.ReadSingle();
                            }
                            m_arr.Add(arrName, memF);
                            break;
                        }                        
                }   // EO switch;
            }
            return true;
        }



    }
} // EO name space
