/*
 * Data types used across the scanner interfaces: a serializable sensor descriptor, a lookup
 * between CBUS_A values and their names or numbers, a holder for ADC channel settings, and a
 * standalone copy of USB camera data. Lookups in CbusTranslation accept only the values listed in
 * its All array.
 */
using System;
using norlania.lib.Interfaces;
using System.Runtime.Serialization;
using System.ServiceModel;
using norlania.sc.ScanDefines;
using melvania.sc.ScanLib;

namespace melvania.lib.Interfaces
{
	/// <summary>
	/// Marked as a data contract so that both properties take part in WCF serialization.
	/// </summary>
	[DataContractAttribute( Namespace = "http://www.scanvendor.example/iSurface" )]
	public class TSensorDescr
	{
		[DataMember]
		public TSensor Role { get; set; }
		[DataMember]
		public int Index { get; set; }
	}
	public class CbusTranslation
	{
		static public CBUS_A[] All = new CBUS_A[] { CBUS_A.ADC, CBUS_A.S3DB0,CBUS_A.S3DB1,CBUS_A.S3DE ,CBUS_A.S3DP,  
			CBUS_A.S3DI , CBUS_A.S3DN , CBUS_A.S3DL0 , CBUS_A.S3DL1 , CBUS_A.TST0 , CBUS_A.TST1 , CBUS_A.BV0 , CBUS_A.BV1 , CBUS_A.BV2 , 
			CBUS_A.BT2 , CBUS_A.S3DC , CBUS_A.S3DO0 , CBUS_A.S3DO1 , CBUS_A.S3DC1 , CBUS_A.S3DQ0 , CBUS_A.S3DQ , CBUS_A.PWR , CBUS_A.LSFTY ,
			CBUS_A.S3DW , CBUS_A.S3DL2 , CBUS_A.S3DL3, CBUS_A.S3DC2,CBUS_A.TILT,CBUS_A.FAN0,CBUS_A.FAN1 };

		static public string AdrToName( CBUS_A a )
		{
			return a.ToString();
		}
		static public CBUS_A NameToAdr( string nm )
		{
			// Linear, case-sensitive match against each listed value's enum name. A name outside
			// All, even one that is a defined enum member, raises ApplicationException.
			foreach( CBUS_A cba in All )
			{
				if( nm == AdrToName( cba ) )
					return cba;
			}
			throw new System.ApplicationException( string.Format( "Unknown CBUS name: {0}", nm ) );
		}
		static public CBUS_A IntToAdr( int nm)
		{
			// Same scan on the numeric enum value, raising ApplicationException for numbers not
			// found in All.
			foreach( CBUS_A cba in All )
			{
				if(nm == (int)cba)
					return cba;
			}
			throw new System.ApplicationException( string.Format( "Unknown CBUS name: {0}", nm ) );
		}
	}
	public class ADC10_Parameter
	{
		public double A, B;
		public int Channel;
		public string Units,Descr;
		public ADC10_Parameter( double _A, double _B, int _Channel, string _Units, string _Descr )
		{
			A = _A; B = _B; Channel = _Channel;
			Units = _Units; Descr = _Descr;
		}
	}

	public class USBCameraData : IUSBCameraData
	{
		/// <summary>
		/// Copies all five interface properties from any IUSBCameraData into a standalone instance.
		/// </summary>
		public USBCameraData( IUSBCameraData _in )
		{
			Type = _in.Type;
			Name = _in.Name;
			SelectKey = _in.SelectKey;
			HAngle = _in.HAngle;
			DirAngle = _in.DirAngle;
		}

		#region IUSBCameraData Members
		public string Type
		{
			get;
			set;
		}

		public string Name
		{
			get;
			set;
		}

		public string SelectKey
		{
			get;
			set;
		}

		public double HAngle
		{
			get;
			set;
		}

		public double DirAngle
		{
			get;
			set;
		}
		#endregion
	}

}
