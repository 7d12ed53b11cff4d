/*
 * Functional block that drives a station's sound output: sound is switched off at hardware
 * initialization and at scan end, and at scan start it is switched on only when SoundEnabled is
 * set. Each switch writes the Sound parameter and then sends a flush command naming parameter 10.
 */
namespace melvania.sc.ScanLib
{
    using HWCore;

    /// <summary>
    /// Parameter the flush command sends: the sound enable parameter (10).
    /// </summary>
    public enum SndFlshScS
    {
        ScND = 10
    }

    public class FBAudioIndicator : CBUSFunctionalBlock
    {
        public bool SoundEnabled { get; set; }

        public FBAudioIndicator(CBUSStation st)
            : base(st)
        {
            FBlockSInitialized = false;
        }

        #region IFunctionalBlock Members

        public override void InitializeHardware()
        {
			soundOff();
        }

		public override string name()
		{
			return "FBAudioIndicator";
		}
		public override string Id { get { return "BW61"; } }

        public override void OnScanStart()
        {
            if (SoundEnabled)
            {
                SoundOn();
            }
            else
            {
				soundOff();
            }
        }
    
        public override void OnScanEnd()
        {
			soundOff();  
        }
        #endregion

        private void SoundOn()
        {
            // Switching on first writes SND1 and SND0, then sets Sound to 1 and flushes it;
            // switching off only clears Sound and flushes.
            Station.SetParam("SND1", 6, 0x0004);
            Station.SetParam("SND0", 7, 0x0038);
            Station.SetParam("Sound", 10, 0x01);
            Station.SendCmd("Sound", CBUS_CMD._flsh_, (int)SndFlshScS.ScND, 0x01);
        }

        private void soundOff()
        {
            Station.SetParam("Sound", 10, 0x00);
            Station.SendCmd("Sound", CBUS_CMD._flsh_, (int)SndFlshScS.ScND, 0x00);
        }

    }
}
