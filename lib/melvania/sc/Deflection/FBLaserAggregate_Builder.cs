/*
 * Builds the laser aggregate functional block and registers it with the module manager.
 * InstantiateFB fetches the laser, the laser safety block and both shutters from the manager,
 * picks a shutter-driven or shutter-less aggregate depending on the laser shutter, and stores the
 * result under the FBLaserAggregate role.
 */
using melvania.lib.RelPRV;
using melvania.sc.InitModules;
using melvania.sc.ScanLib;
using melvania.sc.RalvivikBridge;

namespace melvania.sc.Deflection
{
    public class FBLaserAggregate_Builder : FunctionalBlockBuilder
    {
        public FBLaserAggregate_Builder( ModuleManager mm, IFBlock descr ) : base( mm, descr )
        {
        }

        public override void InstantiateFB()
        {
            var cm = manager.GetCommunicationModule();
            var laser = manager.GetLaser();
            FBLaserSafetyNoDeflection laserSafety = manager.GetLaserSafety();
            IShutter lShutter = manager.GetLaserShutter();
            IShutter rShutter = manager.GetReceiverShutter();

            FBLaserAggregate laserAggregate;
            // A null or disabled laser shutter selects the shutter-less variant, which still
            // receives lShutter even when it is null.
            if (lShutter != null && lShutter.IsEnabled)
            {
                laserAggregate = new FBLaserAggregateShutter( laser, lShutter, rShutter, laserSafety );
            }
            else
            {
                laserAggregate = new FBLaserAggregateNoShutter( laser, lShutter, rShutter, laserSafety );
            }

            manager
                .Fblocks
                .AddFunctionalBlock( FBRole.FBLaserAggregate, laserAggregate );
        }
    }
}
