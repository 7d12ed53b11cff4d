/*
 * Two groups of integer constants: record kinds such as comment, video, calibration and work, and
 * section data formats.
 */
namespace melvania.processing.mflib.readc3d {
	public class SectionTypes {
		public const int
			R_Comment=0,
			R_Video=1,
			R_Calib=3,
			R_Work=4,
			R_CalibEx=5,
			R_DispFreq=10,
			R_DispFormat=100;
		public const int
			SECT_FORMAT_RAW=0,
			SECT_FORMAT_COMPRESSED=8,
			SECT_FORMAT_AGGREGATE=10,
			SECT_FORMAT_MFCPR=11,
			SECT_FORMAT_C5=12,
			SECT_FORMAT_AMPDIST=13;
	}
}
