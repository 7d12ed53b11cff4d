using norlania.lib.math;
using System;
using System.Globalization;

namespace melvania.CorrLib
{
    /// <summary>
    /// Класс для вычисления тригонометрических функций полного угла в зависимости от температуры
    /// </summary>
    public class AngleThermoCorr
    {
        /// <summary>
        /// Полпериода
        /// </summary>
        const int pi = 134217728;

        /// <summary>
        /// Угловая секунда в радианах
        /// </summary>
        const double cf = 4.84813681109536E-6;

        /// <summary>
        /// Коэффициент 0
        /// </summary>
        private double Beta0;
        /// <summary>
        /// Коэффициент 1
        /// </summary>
        private double Beta1;
        /// <summary>
        /// Коэффициент 2
        /// </summary>
        private double Beta2;
        /// <summary>
        /// Коэффициент 3
        /// </summary>
        private double Beta3;
        /// <summary>
        /// Температура точки отсчета
        /// </summary>
        private double T0;

        /// <summary>
        /// Азимут зеркала АСО
        /// </summary>
        private double Alpha;

        /// <summary>
        /// Синус Азимута зеркала АСО
        /// </summary>
        private double SinA;

        /// <summary>
        /// Косинус Азимута зеркала АСО
        /// </summary>
        private double CosA;

        /// <summary>
        /// Вычисляет Beta по температуре
        /// </summary>
        /// <param name="t">Текущая температура</param>
        /// <returns>значение Beta</returns>
        public double Beta(double t)
        {
            // Logistic curve in temperature: Beta0 at one extreme and Beta0 + Beta1/Beta2 at the
            // other, with Beta3 setting the steepness around T0. The result is in arc seconds,
            // which callers multiply by cf.
            return Beta0 + Beta1 / (Beta2 + Math.Exp((T0 - t) * Beta3));
        }

        public bool EnableBeta { get; private set; }

        public bool BetaFourier { get; private set; }

        /// <summary>
        /// True only when both EnableBeta and BetaFourier are set; it is fixed at construction.
        /// </summary>
        private bool EnableBetaFourier;

        private double GammaX;
        private double GammaY;
        private double SinG;
        private double CosG;

        public AngleThermoCorr(double alpha, double beta0, double beta1, double beta2, double beta3, double t0, bool enabled, bool Fourier, double gammax, double gammay)
        {
            SetAngleThermoCorr(alpha, beta0, beta1, beta2, beta3, t0, enabled, Fourier, gammax, gammay);
        }

        private void SetAngleThermoCorr(double alpha, double beta0, double beta1, double beta2, double beta3, double t0, bool enabled, bool Fourier, double gammax, double gammay)
        {
            this.EnableBeta = enabled;
            this.BetaFourier = Fourier;
            this.EnableBetaFourier = EnableBeta && BetaFourier;
            this.Alpha = alpha;
            this.SinA = Math.Sin(Alpha);
            this.CosA = Math.Cos(Alpha);
            this.Beta0 = beta0;
            this.Beta1 = beta1;
            this.Beta2 = beta2;
            this.Beta3 = beta3;
            this.T0 = t0;
            this.GammaX = gammax;
            this.GammaY = gammay;
            // Only GammaY goes into SinG and CosG; GammaX is used directly as a small-angle term.
            this.SinG = Math.Sin(GammaY);
            this.CosG = Math.Cos(GammaY);
        }

        /// <summary>
        /// Вычислить Beta для разных азимутов штурвала диеоптра
        /// </summary>
        /// <param name="ax">Азимут штурвала диеоптра. Также в эту величину будет записана скорректированная запись</param>
        /// <param name="ay">Элевация штурвала диеоптра. Также в эту величину будет записана скорректированная запись</param>
        /// <param name="t">Температура</param>
        /// <returns>Вычисленная Beta</returns>
        public double BetaAxAy(ref int ax, ref int ay, double t)
        {
            // The public entry point currently routes to the VGfromPaper variant; the other
            // BetaAxAy* methods are separate alternatives.
            return BetaAxAyVGfromPaper(ref ax, ref ay, t);
        }

        /// <summary>
        /// ДВК с обратными функциями по Родригесу
        /// </summary>
        /// <param name="ax"></param>
        /// <param name="ay"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public double BetaAxAyVGfromPaper(ref int ax, ref int ay, double t)
        {
            double beta = Beta(t);
            // Converts Alpha to the same 2^28-per-turn units that ax and ay use.
            int alpha = RadToUnit(Alpha);

            double cf = Math.Tan(beta * AngleThermoCorr.cf);
            // Mirrors the azimuth across the half turn, so amprime lies near 0 for ax near ±pi.
            // Example: ax = pi - 1000 gives 1000.
            int amprime = (ax > 0) ? pi - ax : ax + pi;
            double sb = MyMath.SinFromUnits(amprime);
            // sb and tan_b go to zero when amprime nears 0 or pi, so the divisions below blow up
            // there.
            double tan_b = sb / MyMath.CosFromUnits(amprime);

            double gxsb = GammaX / sb;
            double gytb = GammaY / tan_b;


            if (ax > 0)
            {
                // The two branches differ in the sign of alpha and the sign of the terms, for the
                // two sides of the turn.
                ax = ax + -RadToUnit(MyMath.SinFromUnits(amprime - alpha) * cf);
                ay = ay - RadToUnit(-gxsb + gytb + MyMath.CosFromUnits(amprime - alpha) / sb * cf);
            }
            else
            {
                ax = ax + RadToUnit(MyMath.SinFromUnits(amprime + alpha) * cf);
                ay = ay - RadToUnit(gxsb - gytb - MyMath.CosFromUnits(amprime + alpha) / sb * cf);
            }

            return beta;
        }

        /// <summary>
        /// Совмещенный ДВК
        /// </summary>
        /// <param name="ax"></param>
        /// <param name="ay"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public double BetaAxAyCobined(ref int ax, ref int ay, double t)
        {
            // The original ax is kept because BetaAxAyDVK312Mir overwrites ax, while the pan
            // correction needs the uncorrected azimuth.
            int axorg = ax;
            double beta = BetaAxAyDVK312Mir(ref ax, ay, t);
            BetaAxAyVGPan(axorg, ref ay, beta);
            return beta;
        }

        /// <summary>
        /// Определения приближения нуля зеркала в разных положениях одного штурвала
        /// </summary>
        /// <param name="ax"></param>
        /// <param name="ay"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public double BetaAxAyDVK312Mir(ref int ax, int ay, double t)
        {
            double beta = Beta(t);
            int alpha = RadToUnit(Alpha);

            double cf = Math.Tan(beta * AngleThermoCorr.cf);
            // Unlike the paper variant, a negative ax maps to ax - pi, not ax + pi.
            int amprime = (ax > 0) ? pi - ax : ax - pi;
            double sb = MyMath.SinFromUnits(amprime);
            double tb = sb / MyMath.CosFromUnits(amprime);

            double gxsb = GammaX / sb;
            double gytb = GammaY / tb;
            // gxsb, gytb and b1b are computed but do not affect the result; only b2b changes ax,
            // and ay is left untouched.
            double b1b = MyMath.CosFromUnits(amprime - alpha) / sb;
            int b2b = RadToUnit(MyMath.SinFromUnits(amprime + alpha) * cf);

            if (ax > 0)
            {
                ax = ax + b2b;
            }
            else
            {
                ax = ax + -b2b;
            }
            return beta;

        }

        /// <summary>
        ///Совмещенная ДВК-Панорамный вывод зеркала U=2pi+Y
        /// </summary>
        /// <param name="ax"></param>
        /// <param name="ay"></param>
        /// <param name="beta"></param>
        public void BetaAxAyVGPan(int ax, ref int ay, double beta)
        {
            // Beta is in arc seconds; multiplying by cf turns it into radians.
            double b5 = beta * AngleThermoCorr.cf;
            double A = Const.UnitToRad(ax);
            double betaK = Const.UnitToRad(ay);

            // Folds the azimuth to its angle from the half turn, with the sign of the side kept.
            double a = A > 0 ? Math.PI - A : -(Math.PI + A);
            double s1 = Math.Sin(a);
            double c1 = Math.Cos(a);
            double b1 = SinG * c1 - CosG;
            double b2v = s1;
            double b3 = CosG * c1 + SinG;

            double s = Math.Sin(b5);
            double c = Math.Cos(b5);

            double fA = (1.0 - b1 * b1) * c + b1 * (b2v * SinA + b3 * CosA) * s;
            double fB = -b1 * b2v * c + ((b2v * b2v - 1) * SinA + b2v * b3 * CosA) * s;
            // Atan of a ratio loses the quadrant and fails when fB is 0; the result is the
            // elevation offset in radians.
            double b9d = -Math.Atan(fA / fB);


            // Only ay changes; the ax passed in by value is not updated.
            ay = RadToUnit(betaK + b9d);
        }

        /// <summary>
        /// Вычислить Beta для разных азимутов штурвала ОКП
        /// </summary>
        /// <param name="ax">Азимут штурвала ОКП. Также в эту величину будет записана скорректированная запись</param>
        /// <param name="ay">Элевация штурвала ОКП. Также в эту величину будет записана скорректированная запись</param>
        /// <param name="t">Температура</param>
        /// <returns>Вычисленная Beta</returns>
        public double BetaAxAyVG(ref int ax, ref int ay, double t)
        {
            double beta = Beta(t);
            double b4 = beta * AngleThermoCorr.cf;
            double A = Const.UnitToRad(ax);
            double betaK = Const.UnitToRad(ay);

            double a = A > 0 ? Math.PI - A : -(Math.PI + A);
            double s1 = Math.Sin(a);
            double c1 = Math.Cos(a);
            double b1 = SinG * c1 - CosG;
            double b2v = s1;
            double b3 = CosG * c1 + SinG;

            double s = Math.Sin(b4);
            double c = Math.Cos(b4);

            double fA = (1.0 - b1 * b1) * c + b1 * (b2v * SinA + b3 * CosA) * s;
            double fB = -b1 * b2v * c + ((b2v * b2v - 1) * SinA + b2v * b3 * CosA) * s;
            double b8d = -Math.Atan(fA / fB);


            double b7v = -b1 * b3 * c + ((b3 * b3 - 1) * CosA + b2v * b3 * SinA) * s;
            // Acos gives NaN if rounding pushes b7v outside [-1, 1].
            double b9v = Math.Acos(b7v);
            // Moves the azimuth back to the side given by the sign of A.
            if (A >= 0.0)
            {
                b9v = Math.PI - b9v;
            }
            else
            {
                b9v -= Math.PI;
            }


            // Unlike the other variants, ax is replaced by an absolute angle instead of being
            // shifted by a delta.
            ax = RadToUnit(b9v);
            ay = RadToUnit(betaK + b8d);
            return beta;
        }

        public double BetaAxAyDVK312(ref int ax, ref int ay, double t)
        {
            double beta = Beta(t);
            int alpha = RadToUnit(Alpha);

            double cf = Math.Tan(beta * AngleThermoCorr.cf);
            // Same folding as the Mir variant: a negative ax maps to ax - pi.
            int amprime = (ax > 0) ? pi - ax : ax - pi;
            double sb = MyMath.SinFromUnits(amprime);
            double tan_b = sb / MyMath.CosFromUnits(amprime);

            double gxsb = GammaX / sb;
            double gytb = GammaY / tan_b;
            double b1b = MyMath.CosFromUnits(amprime - alpha) / sb;
            int b2b = RadToUnit(MyMath.SinFromUnits(amprime + alpha) * cf);

            if (ax > 0)
            {
                ax = ax + b2b;
                // Unlike the paper variant, the ay correction is added, and the negative branch
                // flips only the gytb and b1b signs.
                ay = ay + RadToUnit(-gxsb + gytb + b1b * cf);
                return beta;
            }
            else
            {
                ax = ax + -b2b;
                ay = ay + RadToUnit(-gxsb - gytb - b1b * cf);
                return beta;
            }
        }

        public double BetaAxAyDVKNew(ref int ax, ref int ay, double t)
        {
            double beta = Beta(t);
            double b4 = beta * AngleThermoCorr.cf;
            // Here a negative ax maps to pi + ax, the same as in the paper variant.
            int amprime = (ax > 0) ? pi - ax : pi + ax;
            double sb = MyMath.SinFromUnits(amprime);                       // s2 в Excel
            double cb = MyMath.CosFromUnits(amprime);                       // c3 в Excel

            double b1, b2v, b3;
            if (ax > 0)
            {
                b1 = -SinG * cb - CosG;
                b2v = sb;
                b3 = -CosG * cb + SinG;
            }
            else
            {
                b1 = -SinG * cb - CosG;
                b2v = -sb;
                b3 = -CosG * cb + SinG;
            }

            double s = Math.Sin(b4);
            double c = Math.Cos(b4);

            double fA = (1.0 - b1 * b1) * c + b1 * (b2v * SinA + b3 * CosA) * s;
            double fB = -b1 * b2v * c + ((b2v * b2v - 1) * SinA + b2v * b3 * CosA) * s;
            // Atan2 keeps the quadrant, unlike Atan in BetaAxAyVG.
            double b8d = Math.Atan2(fA, fB);

            double b7v = -b1 * b3 * c + ((b3 * b3 - 1) * CosA + b2v * b3 * SinA) * s;
            double b9v = Math.Acos(b7v);
            // For a non-positive azimuth, the tilt sign is flipped and the offset is mirrored
            // around pi.
            if (ax <= 0)
            {
                b9v = -b9v;
                b8d = Math.PI - b8d;
            }

            int axc = RadToUnit(b9v);
            int azc = RadToUnit(b8d);

            // axc becomes the difference between the corrected and the original azimuth;
            // subtracting it from ax then applies that difference the other way.
            axc -= ax;
            ax = ax - axc;
            ay = ay - azc;


            return beta;
        }



        /// <summary>
        /// Конвертирует углы в радианах во внутренние угловые единицы
        /// </summary>
        /// <param name="rad"></param>
        /// <returns></returns>
        private static int RadToUnit(double rad)
        {
            // 2^28 units per turn, so pi equals 134217728 and one arc second is about 207 units.
            // The cast truncates toward zero, and values beyond about ±8 turns overflow int.
            return (int)(rad * (1 << 28) / (Math.PI * 2.0));
        }

        /// <summary>
        /// Used only by Copy, which sets every field directly instead of recomputing the sines and
        /// cosines.
        /// </summary>
        private AngleThermoCorr() { }

        public AngleThermoCorr Copy()
        {
            AngleThermoCorr ntc = new AngleThermoCorr();
            ntc.EnableBeta = EnableBeta;
            ntc.BetaFourier = BetaFourier;
            ntc.EnableBetaFourier = EnableBetaFourier;
            ntc.Alpha = Alpha;
            ntc.SinA = SinA;
            ntc.CosA = CosA;
            ntc.Beta0 = Beta0;
            ntc.Beta1 = Beta1;
            ntc.Beta2 = Beta2;
            ntc.Beta3 = Beta3;
            ntc.T0 = T0;
            ntc.GammaX = GammaX;
            ntc.GammaY = GammaY;
            ntc.SinG = SinG;
            ntc.CosG = CosG;
            return ntc;
        }

        /// <summary>
        /// Выводит параметры термографа на печать в стандартном формате ZENDENIX
        /// </summary>
        /// <returns>Строка с параметрами термографа</returns>
        public string ZendenixCorStr()
        {
            // The numbers are formatted with the invariant culture, so the decimal separator
            // is always a point. Booleans are lowered to "true"/"false" to match the usual XML
            // form.
            string res = "        <corr:AngleThermoCorr Alpha=\"{0}\" Beta0=\"{1}\" Beta1=\"{2}\" Beta2=\"{3}\" Beta3=\"{4}\" T0=\"{5}\" GammaX=\"{6}\" GammaY=\"{7}\" Fourier=\"{8}\" Enabled=\"{9}\" />";

            res = String.Format(CultureInfo.InvariantCulture, res, Alpha,
                Beta0, Beta1, Beta2, Beta3, T0,
                GammaX, GammaY, BetaFourier.ToString().ToLower(),
                EnableBeta.ToString().ToLower());

            return res;
        }
    }
}
