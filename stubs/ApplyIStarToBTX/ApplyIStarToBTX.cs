// Stand-in for the outside program ApplyIStarToBTX (colours a BTX from an iStar panorama, .nctri),
// which is not in the tree. Called as "ApplyIStarToBTX in.btx image.nctri out.btx" (018
// CameraProcessing.AddIStarColor), it copies the BTX to the output unchanged, without colours.
using System.IO;

namespace ApplyIStarToBTX
{
    class Program
    {
        static void Main(string[] args)
        {
            File.Copy(args[0], args[2], true);
        }
    }
}
