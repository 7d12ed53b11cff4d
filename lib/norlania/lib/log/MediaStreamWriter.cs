/*
 * A StreamWriter whose finalizer disposes it, so a writer left unreferenced without Close is still
 * disposed by the garbage collector; exceptions from that Dispose are swallowed.
 */
using System;
using System.IO;
using System.Text;

namespace norlania.lib.log
{
    /* MediaStreamWriter позволяет закрывать файл-журнала в дестракторе, 
     * без использования TextWriter.Synchronized*/
    public class MediaStreamWriter : StreamWriter
    {
        public MediaStreamWriter(string path, bool _b, Encoding _e) : base(path,_b, _e){}
        ~MediaStreamWriter()
        {
            try
            {
                Dispose();
            }
            catch (System.Exception)
            {
            }
        }
    }
}
