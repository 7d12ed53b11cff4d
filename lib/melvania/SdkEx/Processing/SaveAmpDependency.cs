/*
 * Writes one scan's amplitude-correction results to several files next to the scan. It produces a
 * CSV table of old, computed and combined corrections per frequency over distance steps, two
 * error-scatter PNG images per frequency, a phase JPEG per picture and frequency, and an XML .cor
 * file holding the combined corrections. The combined value is always the sum of the ray
 * corrector's existing ACorr and the new AmpDepCorr value. With _sqrt set, distance samples are
 * spaced quadratically instead of linearly. Axis labels are drawn pixel by pixel with _adddigit.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using melvania.CorrLib;
using melvania.processing.mflib.project;
using melvania.processing.mflib.work;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.SdkEx.Processing {
    ///<summary>Storing AMP dependency in file</summary>
    public class SaveAmpDependency {
        ///<summary>Storing AMP dependency in file</summary>
        public static string SaveAmpDep(MFScan prj, RayInfoEx rays, AmpDepCorr corr, RSPadCS[] picarr, bool _sqrt) {
            // fnb is the scan's directory with its separator, plus "am_" and the file name without
            // extension; with no separator in the path LastIndexOf gives -1, so the prefix is just
            // "am_" plus the name.
            string fn = prj.ScanName, fnb = fn.Substring(0, fn.LastIndexOf(Path.DirectorySeparatorChar)+1)+"am_"+Path.GetFileNameWithoutExtension(fn);
            int NFr = rays.NFreqs();
            string[] _opmods = rays.OpModes(), _freps = rays.FreqPasses();
            string _fn = fnb+".csv";
            int STEP = corr.GetStep();
            // Samples cover distances 0 to 20000 inclusive, so a STEP of 1000 gives 21 rows.
            int NSTEP = 20000/STEP + 1;
            StreamWriter sw = new StreamWriter(_fn);
            sw.NewLine = "\r\n";
            sw.WriteLine("Scan: {0}", fn);
            sw.WriteLine("Scan Time: {0}", prj.Head.ScanTime);
            sw.WriteLine("Old ZENDENIX: {0}", prj.ZENDENIXName);
            sw.WriteLine("ConfKey: {0}", prj.CfgName);
            FileVersionInfo fv = FileVersionInfo.GetVersionInfo(Application.ExecutablePath);
            sw.WriteLine("Application Version: {0}", fv.FileVersion); 
            string s = "A";
            for(int i = 0; i < NFr; i++) {
                string _f = _freps[i].Substring(2);
                // The first character of each frequency pass is read as one decimal digit indexing
                // the op-mode list, and the text from the third character on is the frequency key;
                // the .cor section reads them the same way.
                string _m = _opmods[_freps[i][0]-'0'];
                s += string.Format(",{0}/{1}(old),{0}/{1}(corr),{0}/{1}(new),sigma", _m, _f);
            }
            sw.WriteLine(s);
            for(int i = 0; i < NSTEP; i++) {
                int at = i*STEP;
                if(_sqrt)
                    at = at*at/20000;
                s = at.ToString();
                for(int j = 0; j < NFr; j++) {
                    ACorrStruct acs = rays.Corrector(j).ACorr;
                    // A corrector without ACorr contributes 0, so the "new" column then equals the
                    // computed correction.
                    int d1 = (acs != null) ? (int)acs.GetCorr(at) : 0;
                    int d2 = corr.GetCorr(j, at);
                    // Sigma is looked up by row index i, not by the distance at.
                    s += string.Format(",{0},{1},{2},{3:F0}", d1, d2, d2+d1, corr.GetSigma(j, i));
                }
                s = s + "\r\n";
                sw.Write(s);
            }
            sw.Close();
            int NJ = corr.NFr;
            double sc = 0.002;
            int tx = 56;   // left edge of the grid
            for(int ifr = 0; ifr < NJ; ifr++) {
                double wl = rays.Corrector(ifr).WaveLength*sc;
                // Column 0 of each error row is read as the distance; columns 1 and 2 are plotted
                // into separate images, saved as _old and _new.
                int[,] v = corr.GetError(ifr);
                for(int i = 1; i < 3; i++) {
                    int[,] a = new int[960,751];
                    // mx starts at 1 so the shading below never divides by zero, even when no
                    // point lands on the grid.
                    int mx = 1;
                    for(int j = 0; j < v.GetLength(0); j++) {
                        // Dividing the distance by 25 gives the pixel column, and the value is
                        // scaled so that row 375 is zero; points outside the 960x751 grid are
                        // dropped.
                        int x = v[j,0]/25, y = (int)(v[j,i]*(75/sc/65536))+375;
                        if(y >= 0 && y <= 750 && x >= 0 && x < 960)
                            mx = Math.Max(++a[x,y], mx);
                    }
                    using(Bitmap img = new Bitmap(1024, 768, System.Drawing.Imaging.PixelFormat.Format24bppRgb)) {
                        // Only the margins are painted white here; the grid area is filled by the
                        // next loop.
                        for(int x = 0; x < 1024; x++)
                            for(int y = 0; y < 768; y++)
                                if(x < tx || x >= tx+960 || y < 9 || y > 759)       // grid is 9..759
                                    img.SetPixel(x, y, Color.White);
                        for(int x = 0; x < 960; x++)
                            for(int y = 0; y <= 750; y++) {
                                // Square-root shading: a count equal to mx gives h = 192 and
                                // black, mx 100 with count 25 gives grey 96, and empty cells stay
                                // white.
                                double h = Math.Sqrt((double)a[x,y]/mx)*192;
                                int c = (h == 0) ? 255 : 192-(int)h;
                                // Rows are flipped so larger values appear higher; grid row 375
                                // lands on image row 384, where the red axis is drawn.
                                img.SetPixel(x+tx, 759-y, Color.FromArgb(c, c, c));
                            }
                        for(int x = 0; x < 960; x++)
                            img.SetPixel(x+tx, 384, Color.Red);
                        for(int y = 9; y <= 759; y++)
                            img.SetPixel(tx, y, Color.Red);
                        for(int x = 1; x < 16; x++) {
                            for(int y = 374; y <= 385; y++)
                                img.SetPixel(x*60+tx, y, Color.Red);
                            // Each tick is 60 pixels, which is 1500 distance units at 25 per
                            // pixel; in quadratic mode the label is (x*1500)^2/20000, so tick 4
                            // reads 1800.
                            int dv = _sqrt ? (int)(x*x*112.5) : x*1500;
                            int xd = x*60+tx+15;
                            // Digits are drawn right to left, 6 pixels apart, and shorter numbers
                            // are shifted left 3 pixels per missing digit.
                            if(dv < 10000)
                                xd -= 3;
                            if(dv < 1000)
                                xd -= 3;
                            while(dv > 0) {
                                _adddigit(img, xd, 387, dv%10);
                                dv /= 10;
                                xd -= 6;
                            }
                        }
                        // Nine vertical-axis ticks, 75 pixels apart, centred on row 384.
                        for(int y = -4; y <= 4; y++) {
                            for(int x = tx-3; x <= tx+8; x++)
                                img.SetPixel(x, y*75+384, Color.Red);
                            if(y != 0) {
                                double dv = Math.Abs(y)*wl/1000;
                                // mag is the number of digits placed before glyph 10, clamped to
                                // 0..3, and iv keeps four digits: dv 2.5 gives mag 1 and iv 250,
                                // drawn right to left as 0, 5, glyph 10, 2.
                                int mag = (int)Math.Max(0, Math.Log10(dv)+1);
                                if(mag > 3)
                                    mag = 3;
                                int iv = (int)(dv*Math.Pow(10, 3-mag));
                                int xd = tx-6;
                                for(int x = 3; x >= 0; x--) {
                                    if(x == mag) {
                                        _adddigit(img, xd, y*75+380, 10);
                                        xd -= 3;
                                    }
                                    if(x == 0)
                                        break;
                                    _adddigit(img, xd, y*75+380, iv%10);
                                    xd -= 6;
                                    iv /= 10;
                                }
                                // Glyph 11 is added only on ticks below the centre line, where the
                                // flipped grid holds negative values.
                                if(y > 0) {
                                    _adddigit(img, xd, y*75+380, 11);
                                    xd -= 4;
                                }
                            }
                        }
                        string nm = fnb + "#"+ifr + (i == 1 ? "_old.png" : "_new.png");
                        img.Save(nm, ImageFormat.Png);
                    }
                }
            }
            for(int im = 0; im < picarr.Length; im++) {
                int nx = picarr[im].RSP.Grid.NX, ny = picarr[im].RSP.Grid.NY;
                for(int ifr = 0; ifr < NJ; ifr++)
                    using(Bitmap img = new Bitmap(nx, ny, System.Drawing.Imaging.PixelFormat.Format24bppRgb)) {
                        MemS phase = (MemS)picarr[im].RSP.GetBedArray("Ph"+ifr);
                        for(int x = 0; x < nx; x++)
                            for(int y = 0; y < ny; y++) {
                                // C# remainder keeps the dividend's sign, so -1000 gives -345 and
                                // red 134, while non-negative values are drawn in green.
                                int v = phase[x,y]%655;
                                int c = (int)(Math.Abs(v)/655.0*255.0);
                                if(v < 0)
                                    img.SetPixel(x, y, Color.FromArgb(c, 0, 0));
                                else
                                    img.SetPixel(x, y, Color.FromArgb(0, c, 0));
                            }
                        // Named prefix_pl#frequency#picture.jpg, one per picture and frequency.
                        img.Save(fnb+"_pl#"+ifr+"#"+im+".jpg", ImageFormat.Jpeg);
                    }
            }
            string fnm = fnb+".cor";
            sw = new StreamWriter(fnm);
            sw.NewLine = "\r\n";
            sw.WriteLine("<PARAMETERS xmlns:corr=\"corr\">");
            sw.WriteLine("  <corr:Corrections>");
            sw.WriteLine("    <corr:C.DistAmplGroup>");
            for(int i = 0; i < NFr; i++) {
                string s1 = "";
                string _f = _freps[i].Substring(2);
                string _m = _opmods[_freps[i][0]-'0'];
                ACorrStruct acs = rays.Corrector(i).ACorr;
                // Linear mode writes only values and gives the spacing in ACorrStep; quadratic
                // spacing is not uniform, so each value is written after its distance in
                // DistAmplVar.
                if(!_sqrt) {
                    for(int j = 0; j < NSTEP; j++) {
                        int at = j*STEP;
                        int d1 = (acs != null) ? (int)acs.GetCorr(at) : 0;
                        int d2 = corr.GetCorr(i, at);
                        if(j > 0)
                            s1 += " ";
                        s1 = s1 + (d1+d2).ToString();
                    }
                    sw.WriteLine("      <corr:C.DistAmpl FreqTypeKey=\"{0}\" OpModeKey=\"{1}\" ACorrStep=\"{2}\">{3}</corr:C.DistAmpl>", _f, _m, STEP, s1);
                } else {
                    for(int j = 0; j < NSTEP; j++) {
                        int at = j*STEP;
                        at = at*at/20000;
                        int d1 = (acs != null) ? (int)acs.GetCorr(at) : 0;
                        int d2 = corr.GetCorr(i, at);
                        if(j > 0)
                            s1 += " ";
                        s1 = s1 + at.ToString() + " " + (d1+d2).ToString();
                    }
                    sw.WriteLine("      <corr:C.DistAmplVar FreqTypeKey=\"{0}\" OpModeKey=\"{1}\">{2}</corr:C.DistAmplVar>", _f, _m, s1);
                }
            }
            sw.WriteLine("    </corr:C.DistAmplGroup>");
            sw.WriteLine("  </corr:Corrections>");
            sw.WriteLine("</PARAMETERS>");
            sw.Close();
            // Only the .cor path is returned; the CSV and image names follow from the same prefix.
            return fnm;
        }

        /// <summary>
        /// Draws glyph c from Digits as 7 rows of 5 bits in green, with row i taken from
        /// Digits[c*7+i]; bit j goes to column x-j, so (x, y) is the glyph's top-right corner.
        /// </summary>
        private static void _adddigit(Bitmap bmp, int x, int y, int c) {
            for(int i = 0; i < 7; i++)
                for(int j = 0; j < 5; j++)
                    if((Digits[c*7+i]&(1<<j)) != 0)
                        bmp.SetPixel(x-j, y+i, Color.Green);
        }

        /// <summary>
        /// Seven bytes per glyph and twelve glyphs, so _adddigit accepts c from 0 to 11.
        /// </summary>
        private static byte[] Digits = {
            0x0E, 0x11, 0x11, 0x11, 0x11, 0x11, 0x0E,
            0x02, 0x06, 0x0A, 0x02, 0x02, 0x02, 0x07,
            0x0E, 0x11, 0x01, 0x02, 0x0C, 0x10, 0x1F,
            0x0E, 0x11, 0x01, 0x06, 0x01, 0x11, 0x0E,
            0x02, 0x06, 0x0A, 0x1F, 0x02, 0x02, 0x07,
            0x1F, 0x10, 0x10, 0x1E, 0x01, 0x11, 0x0E,
            0x0E, 0x11, 0x10, 0x1E, 0x11, 0x11, 0x0E,
            0x11, 0x01, 0x02, 0x04, 0x04, 0x04, 0x04,
            0x0E, 0x11, 0x11, 0x0E, 0x11, 0x11, 0x0E,
            0x0E, 0x11, 0x11, 0x0F, 0x01, 0x11, 0x0E,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x03, 0x03,
            0x00, 0x00, 0x00, 0x07, 0x00, 0x00, 0x00};
    }
}
