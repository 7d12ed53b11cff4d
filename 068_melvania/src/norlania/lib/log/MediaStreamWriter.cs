/*
 * A StreamWriter whose finalizer calls Dispose and ignores any exception that disposal throws.
 */
using System.IO;
using System.Text;

namespace norlania.lib.log
{
    public class MediaStreamWriter : StreamWriter
    {
        public MediaStreamWriter(string path, bool _b, Encoding _e) : base(path, _b, _e) { }
        ~MediaStreamWriter()
        {
            try { Dispose(); }catch { }
        }
    }
}
