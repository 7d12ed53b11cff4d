namespace norlania.lib.support {

    using System;
    using System.Collections.Generic;

    internal delegate void CreateDirCompleteDel(int statusCode);
    internal delegate void DeleteCompleteDel(int statusCode);
    internal delegate void DownloadCompleteDel(int statusCode);
    public interface IInfoMessageDeliverer {
        bool Deliver(InfoMessage _msg);
        string Name();
    }
    internal delegate void ListCompleteDel(List<String> files, int statusCode);
    internal delegate void UploadCompleteDel(int statusCode, Object state);
}
