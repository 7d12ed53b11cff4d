// Boolean, threshold and editable layers composite into the RGB bitmap.
using System.Collections;
using System.Drawing;
using melvania.lib.Gen;
using melvania.lib.Layers;
using norlania.lib.math;
using norlania.lib.math.geom;
using Xunit;

namespace melvania.Tests
{
    public class LayersTests
    {
        [Fact]
        public void ThresholdAndEditableMasksCompositeOverTheValueLayer()
        {
            var values = new MemS(4, 2);
            for (int x = 0; x < 4; x++)
                for (int y = 0; y < 2; y++)
                    values[x, y] = (short)(100 * (x + 1));
            // The threshold mask is set at (0,0) and (1,0), and the editable layer is later set at
            // (3,1) and (1,0).
            var thr = new LayerBoolThreshold(new BitMask(4, 2), "Threshold");
            thr.SetB(0, 0, true);
            thr.SetB(1, 0, true);
            var edt = new LayerBoolEditable("Edit", 4, 2);
            // With OR, a point is set if either layer has it, and edits made after construction
            // are still seen.
            var comp = new LayerComposite(new ArrayList { thr, edt }, new ArrayList { LayerOperation.OR }, "Both");
            edt.SetB(3, 1, true);   // the composite follows the editable layer
            edt.SetB(1, 0, true);
            Assert.True(comp.GetB(0, 0));
            Assert.True(comp.GetB(3, 1));
            // (2,0) is set in neither layer.
            Assert.False(comp.GetB(2, 0));

            // SUB keeps threshold points that the editable layer lacks: (0,0) stays, and (1,0),
            // set in both, is cleared.
            comp.Update(new ArrayList { thr, edt }, new ArrayList { LayerOperation.SUB });
            Assert.True(comp.GetB(0, 0));
            Assert.False(comp.GetB(1, 0));

            var rgb = new RGBComposite(4, 2);
            rgb.AddILayer(new LayerA(values, "A"), new Val2ColorConst(Color.Black, Color.Blue), 1);
            // The composite mask is painted red over the value layer where it is set.
            rgb.AddILayer(comp, new Val2ColorConst(Color.Red), 2);
            Bitmap bmp = ((IRGB)rgb).GetImage();
            // layer row 0 is the bottom row of the picture
            Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(0, 1).ToArgb());
            // Picture (1,1) is layer (1,0), which SUB cleared, so the value layer's colour shows.
            Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(1, 1).ToArgb());
            // Picture (3,0) is layer (3,1), which is only in the editable layer and so is absent
            // after SUB.
            Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(3, 0).ToArgb());
            // Masks names only the boolean layer added, not the value layer.
            Assert.Equal(new[] { "Both" }, rgb.Masks);
        }
    }
}
