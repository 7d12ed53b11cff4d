using melvania.lib.Interfaces;

namespace melvania.sc.ScanLib
{
	/// <summary>
    /// Hardware transaction on a CBUS parameter
	/// </summary>
	#region Interface ICbusParameter
    public interface ICbusParameter
    {
        string Name { get; }
		/// <summary>
		/// Known and Present are separate: a parameter can be defined for the module yet absent
		/// from the connected hardware.
		/// </summary>
		bool Known { get; }
        bool Present { get; } 
        int GetValue(); // Read the value from the module
        void Sync(); // Write the value set with Set() to the module
        void Set(int v); // Set value in any way (write it to EEPROM or just to the soft memory module)
        /// <summary>
        /// SoftSet changes only the in-memory value. Set may also write EEPROM, and Sync pushes the
        /// Set value to the module.
        /// </summary>
        void SoftSet(int v); // Set value not changing EEPROM in any way but taking it into account for following laser triggering
        CBUSParams Id { get; }
		string FullName { get; }
		CBUSHParameter GetHost();
        void ForcedSet ( int v );
	}

 	#endregion // Interface ICbusParameter
}
