/*
 * Eight int fields laid out in 32 bytes, which the Size constant records; the last two are Unused0
 * and Unused1.
 */
namespace melvania.sc.ScanStreaming
{
    internal struct ImprovedSectionHeader
    {
        public const int Size = 32;
        public int NS;
        public int AMode;
        public int BaseAmp;
        public int NXErr;
        public int NYErr;
        public int BaseFrDecl;
        public int Unused0;
        public int Unused1;
    }
}
