/*
 * Keeps a table of CBUS parameter objects keyed by the string form of their CBUSParams identifier;
 * the Generic identifier is rejected, and Hashtable.Add throws on a repeated key.
 */
using System;
using System.Collections;
using melvania.lib.Interfaces;

namespace melvania.sc.ScanLib
{
    public class CBUSMapper
    {
        private Hashtable CBUSMapping;

        public CBUSMapper(ModuleManager mm)
        {
            CBUSMapping = new Hashtable();
        }

        public void AddCBUSMapping(CBUSHParameter chp, CBUSParams _id)
        {
            if (CBUSParams.Generic == _id)
                throw new Exception("Attempt to register Generic parameters with CBUS mapping");
            CBUSMapping.Add(_id.ToString(), chp);
        }
    }
}
