/*
 * Declares the common hardware module contract: open, ping, reset and close calls, identity
 * values, and the module's stations.
 */
using System.Windows.Forms;



namespace norlania.hwlib.module {
    public interface IModule {

        bool Open();
        bool Ping();
        bool Ready { get;}
        void Close();
        bool RST();
       
        string FMID { get; }
        int SN { get;}
        int MHR { get;}
        IStation[] GetStations();
    }


}
