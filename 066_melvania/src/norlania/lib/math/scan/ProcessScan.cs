/*
 * Settings structs for scan processing and export. Each renders itself as a colon-separated string
 * with GetString and fills itself from an already split argument array with FillFromString.
 * Filters use keyed pairs, coordinates use letters, and marker search uses ordered D/L/Z pairs
 * followed by R/S/C sections. The export structs take a file name plus format and units or
 * resolution, then optional trailing numbers and letter flags. Letter flags are checked through
 * ProcessScanData.HasLetter, and most numbers go through InvDouble.
 */
using System;
using norlania.lib.Interfaces;
using norlania.lib.log;
using norlania.sc.ScanLib;
using norlania.sc.ScanDefines;
using System.Drawing.Imaging;
using System.IO;
using System.Globalization;
namespace norlania.lib.math.scan
{
	[Serializable]
	public struct ProcessScanFilters
	{
		public bool UseMinAmp, UseMaxAmp, UseMinDist, UseMaxDist, UseIncAngle, UseGapWidth, UseMinAreaSize;
		public double GapWidth, IncidenceAngle, MinDist, MaxDist, MinAmp, MaxAmp, MinAreaSize;
		/// <summary>
		/// Each enabled filter appends its key and value. With only GapWidth and MinAmp enabled,
		/// the result is ":gap:" plus GapWidth in F2, then ":amin:" plus MinAmp in F0. Disabled
		/// filters add nothing.
		/// </summary>
		internal string GetString()
		{
			string res = "";
			if( UseGapWidth )
				res += ":gap:" + InvDouble.toString(GapWidth, "F2");
			if( UseIncAngle )
				res += ":alim:" + InvDouble.toString(IncidenceAngle, "F2");
			if( UseMinDist )
				res += ":dmin:" + InvDouble.toString(MinDist, "F2");
			if( UseMaxDist )
				res += ":dmax:" + InvDouble.toString(MaxDist, "F2");
			if( UseMinAmp )
				res += ":amin:" + InvDouble.toString(MinAmp, "F0");
			if( UseMaxAmp )
				res += ":amax:" +InvDouble.toString( MaxAmp, "F0");
			if( UseMinAreaSize )
				res += ":asize:" + InvDouble.toString(MinAreaSize, "F0");
			return res;
		}

		internal bool FillFromString( string[] args )
		{
			// Resetting the whole struct first clears every Use flag, so filters not named in args
			// end up disabled.
			this = new ProcessScanFilters();
			// Reads key/value pairs; unknown keys are skipped and an unpaired last element is
			// ignored. For example, ["dmax","40","amin","100"] enables only MaxDist and MinAmp.
			for( int i = 0; i < args.Length - 1; i += 2 )
			{
				switch( args[ i ] )
				{
				case "gap":
					UseGapWidth = true;
					GapWidth = InvDouble.Parse( args[ i + 1 ] );
					break;
				case "alim":
					UseIncAngle = true;
					IncidenceAngle = InvDouble.Parse( args[ i + 1 ] );
					break;
				case "dmin":
					UseMinDist = true;
					MinDist = InvDouble.Parse( args[ i + 1 ] );
					break;
				case "dmax":
					UseMaxDist = true;
					MaxDist = InvDouble.Parse( args[ i + 1 ] );
					break;
				case "amin" :
					UseMinAmp = true;
					MinAmp = InvDouble.Parse( args[ i + 1 ] );
					break;
				case "amax" :
					UseMaxAmp = true;
					MaxAmp = InvDouble.Parse( args[ i + 1 ] );
					break;
				case "asize":
					UseMinAreaSize = true;
					MinAreaSize = InvDouble.Parse( args[ i + 1 ] );
					break;
				}
			}
			return true;
		}
	}

	[Serializable]
	public struct ExportCoords
	{
		/// <summary>
		/// Bits 1, 2, 4 and 8 map to Y, P, T and A. For example, 5 gives "YT".
		/// </summary>
		internal static string GetString( int _orient )
		{
			string res = "";
			if( ( _orient & 1 ) != 0 )
				res += "Y";
			if( ( _orient & 2 ) != 0 )
				res += "P";
			if( ( _orient & 4 ) != 0 )
				res += "T";
			if( ( _orient & 8 ) != 0 )
				res += "A";
			return res;
		}
		internal static int FillFromString( string[] args )
		{
			// Only the first argument is read, and each letter found in it sets its bit. An empty
			// array gives 0.
			if( args.Length == 0 ) return 0;
			int res = 0;
			if( ProcessScanData.HasLetter( args[ 0 ], 'Y' ) )
				res++;
			if( ProcessScanData.HasLetter( args[ 0 ], 'P' ) )
				res += 2;
			if( ProcessScanData.HasLetter( args[ 0 ], 'T' ) )
				res += 4;
			if( ProcessScanData.HasLetter( args[ 0 ], 'A' ) )
				res += 8;
			return res;
		}
	}

	[Serializable]
	public struct MarkerSearchParams
	{
		public int MaxNMarkers, MarkersMaxDist, MarkersMinDist;
		public bool FindRect, FindSph, FindCircular;
		public double RMin, RMax;
		public int Threshold;
		public double RectangularQual, SphericalQual, SSize;

		internal string GetString( bool _frect )
		{
			bool fsph = FindSph, fcir = FindCircular;
			// The rectangular section is written when requested, or when neither spherical nor
			// circular search is on. So the string always names at least one shape.
			bool frect = FindRect || _frect || ( !fsph && !fcir );
			// Apart from RMin and RMax, numbers here use the default ToString, so their decimal
			// separator follows the current culture.
			string res = MaxNMarkers.ToString();
			res += ":D:" + MarkersMaxDist;
			res += ":L:" + MarkersMinDist;
			res += ":Z:" + SSize;
			if( frect )
				res += ":R:" + RectangularQual;
			if( fsph )
				res += ":S:" + SphericalQual + ":" + InvDouble.toString( RMin, "F3" ) +
							    ":" + InvDouble.toString( RMax, "F3" );
			if( fcir )
				res += ":C:" + Threshold;
			return res;
		}
		internal bool FillFromString( string[] args )
		{
			System.IO.TextWriter conOut = System.Console.Out;
			if( args.Length < 1 )
			{
				conOut.WriteLine( "Too few arguments" );
				return false;
			}
			// The count is mandatory, and int.Parse throws on bad text instead of returning false.
			// MarkersMaxDist and MarkersMinDist default to 100000000 and 0 when D and L are
			// absent.
			MaxNMarkers = int.Parse( args[ 0 ] );
			MarkersMaxDist = 100000000;
			MarkersMinDist = 0;
			int start = 1;
			// The optional D, L and Z pairs are recognised only in this order, ignoring case. For
			// example, ["20","L","5"] skips D and sets MarkersMinDist to 5.
			if( args.Length > 1 && args[ start ].Equals( "D", StringComparison.InvariantCultureIgnoreCase ) )
			{
				start++;
				MarkersMaxDist = int.Parse( args[ start ] );
				start += 1;
			}
			if( args.Length > 2 && args.Length > start && args[ start ].Equals( "L", StringComparison.InvariantCultureIgnoreCase ) )
			{
				start++;
				MarkersMinDist = int.Parse( args[ start ] );
				start += 1;
			}
			if( args.Length > 3 && args.Length > start && args[ start ].Equals( "Z", StringComparison.InvariantCultureIgnoreCase ) )
			{
				start++;
				SSize = double.Parse( args[ start ] );
				start += 1;
			}
			// Any tokens left after the count and D/L/Z clear all three shape flags and are read
			// as optional R, S and C sections, in that order. A remaining token matching none of
			// them leaves all flags false, and true is still returned.
			if( args.Length > start )
			{
				FindSph = false; FindRect = false; FindCircular = false;
				if( args[ start ].Equals( "R", StringComparison.InvariantCultureIgnoreCase ) )
				{
					start++;
					FindRect = true;
					if( args.Length < start + 1 )
					{
						conOut.WriteLine( "Too few arguments for RectangularQual parameter" );
						return false;
					}
					// Each section prints a console message and returns false when its value is
					// missing or fails to parse. Values other than RMin and RMax parse with the
					// current culture.
					bool ok = double.TryParse( args[ start++ ], out RectangularQual );
					if( !ok )
					{
						conOut.WriteLine( "Failed to parse RectangularQual" );
						return false;
					}
				}
				if( args.Length >= start + 1 && args[ start ].Equals( "S", StringComparison.InvariantCultureIgnoreCase ) )
				{
					start++;
					if( args.Length < start + 1 )
					{
						conOut.WriteLine( "Too few arguments for SphericalQual parameter" );
						return false;
					}
					FindSph = true;
					SphericalQual = 0.05;
					bool ok = double.TryParse( args[ start++ ], out SphericalQual );
					if( !ok )
					{
						conOut.WriteLine( "Failed to parse SphericalQual" );
						return false;
					}
					if( args.Length < start + 1 )
					{
						conOut.WriteLine( "Too few arguments for RMin parameter" );
						return false;
					}
					// Commas become dots and the invariant culture is used, so "0,02" and "0.02"
					// both give 0.02.
					ok = double.TryParse( args[ start++ ].Replace( ',', '.' ), NumberStyles.Float, CultureInfo.InvariantCulture, out RMin );
					if( !ok )
					{
						conOut.WriteLine( "Failed to parse RMin" );
						return false;
					}
					if( args.Length < start + 1 )
					{
						conOut.WriteLine( "Too few arguments for RMax parameter" );
						return false;
					}
					ok = double.TryParse( args[ start++ ].Replace( ',', '.' ), NumberStyles.Float, CultureInfo.InvariantCulture, out RMax );
					if( !ok )
					{
						conOut.WriteLine( "Failed to parse RMax" );
						return false;
					}
				}
				if( args.Length >= start + 1 && args[ start ].Equals( "C", StringComparison.InvariantCultureIgnoreCase ) )
				{
					start++;
					if( args.Length < start + 1 )
					{
						conOut.WriteLine( "Too few arguments for SphericalQual parameter" );
						return false;
					}
					FindCircular = true;
					Threshold = 1000;
					bool ok = int.TryParse( args[ start++ ], out Threshold );
					if( !ok )
					{
						conOut.WriteLine( "Failed to parse Threshold" );
						return false;
					}
				}
				return true;
			}

			//////// Defaults
			FindRect = true;
			// Reached only when nothing follows the count and the D/L/Z pairs. Rectangular search
			// with quality 0.66 becomes the default, and SSize is set to 3 even if Z was given.
			FindSph = false;
			FindCircular = false;
			RectangularQual = 0.66;
			SphericalQual = 0.05;
			SSize = 3;
			return true;
		}
	}

	[Serializable]
	public struct MarkerExportParams
	{
		public string FileName;
		public string Format;
		public string Units;

		internal string GetString()
		{
			// The file name is expanded to a full path and followed by "::", then the format and
			// units joined by single colons.
			return Path.GetFullPath( FileName ) + "::" + Format + ":" + Units;
		}
		internal bool FillFromString( string fname, string[] args )
		{
			// Needs at least format and units; with fewer, it returns false and leaves the struct
			// unchanged.
			if( args.Length < 2 ) return false;
			FileName = fname;
			Format = args[ 0 ];
			Units = args[ 1 ];
			return true;
		}
	}

	[Serializable]
	public struct CloudExportParams
	{
		public string FileName;
		public string Format;
		public string Units;
		public double Percent, MaxNPoints;
		public bool EqRes;
		public bool OnGrid;

		internal string GetString()
		{
			string pf = Path.GetFullPath( FileName );
			string grid = "";
			if( EqRes || OnGrid ) grid = ":" + ( EqRes ? "E" : "" ) + ( OnGrid ? "G" : "" );
			return pf + "::" + Format + ":" + Units + ":" + InvDouble.toString( Percent, "F4" ) + ":" + InvDouble.toString( MaxNPoints, "G6" )+grid;
		}

		internal bool FillFromString( string fname, string[] args )
		{
			if( args.Length < 2 ) return false;
			FileName = fname;
			// The format is lower-cased, and "btxv6" also forces the .btxv6 file extension.
			Format = args[ 0 ].ToLower();
			if( Format == "btxv6" )
				FileName = Path.ChangeExtension( FileName, ".btxv6" );
			Units = args[ 1 ];
			Percent = 1;
			MaxNPoints = 1E+12;
			EqRes = OnGrid = false;
			// A last argument at index 2 or later whose first character is not a digit is read as
			// the E and G letter flags and left out of the numbers.
			int j = args.Length - 1;
			// Check the last parameter is a letter format string
			if( j >= 2 && !char.IsDigit( args[ j ][ 0 ] ) )
			{
				EqRes = ProcessScanData.HasLetter( args[ j ], 'E' );
				OnGrid = ProcessScanData.HasLetter( args[ j ], 'G' );
				j--;
			}
			for( int i = 2; i <= j; i++ )
			{
				// Each number is placed by size: 1 or less is Percent, anything larger is
				// MaxNPoints. For example, ["ply","mm","0.25","500000","EG"] gives Percent 0.25,
				// MaxNPoints 500000 and the flag token "EG". Numbers not given keep the defaults 1
				// and 1E+12.
				double a = InvDouble.Parse( args[ i ] );
				if( a <= 1 ) Percent = a; else MaxNPoints = a;
			}
			return true;
		}
	}
	[Serializable]
	public struct PictureExportParams
	{
		public string FileName;
		public string Format;
		public double Resolution;
		public double MaxNPoints;
		public bool Spherical;
		internal string GetString()
		{
			string pf = Path.GetFullPath( FileName );
			return pf + "::" + Format + ":" + InvDouble.toString( Resolution, "F2" ) + ":" + InvDouble.toString( MaxNPoints, "G6" ) + ( Spherical ? ":S" : "" );
		}

		internal bool FillFromString( string fname, string[] args )
		{
			if( args.Length < 2 ) return false;
			FileName = fname;
			Format = args[ 0 ];
			Resolution = InvDouble.Parse( args[ 1 ] );
			MaxNPoints = 10000000000.0;
			Spherical = false;
			// A final "S" in either case marks spherical output and is dropped before the optional
			// point limit is read.
			int j = args.Length - 1;
			// Check whether the last parameter is the spherical flag
			if( j >= 2 && args[ j ].ToUpper() == "S" )
			{
				Spherical = true; j--;;
			}
			if( j >= 2 )
				MaxNPoints = InvDouble.Parse( args[ 2 ] );
			return true;
		}
	}
}
