using System;

using melvania.lib.HWEnv;


namespace melvania.sc.Deflection
{
    /// <summary>
    /// Provides calculation functions used in client tasks like calculation of
    /// slow zones lengths etc.
    /// </summary>
    public static class MotorCalc
    {
        public static double RealSpeed = 0.0;
        public static double Time = 0.0;

        /// <summary>
        /// rpos is in degrees and speed and acc are in revolutions, with a trapezoid profile.
        /// Example: 720°, speed 1, acc 1 gives tr=1, ar=1, nr=1, so 1+2=3 s. Short moves use a
        /// triangle of duration 2·sqrt(range/acc).
        /// </summary>
        public static double MovementTime(double rpos, double speed, double acc)
        {
            if (acc <= 0.0)
                throw new ArgumentOutOfRangeException("acc", "Acceleration should be positive");

            double range = Math.Abs(rpos) / 360; // in circles
            speed = Math.Abs(speed);
            double tr = speed / acc;
            double ar = tr * speed;
            double nr = range - ar;

            if (nr >= 0)
                return nr / speed + 2 * tr;
            else
            {
                double sr = Math.Sqrt(range / acc);
                return 2*sr;
            }
        }

        public static double CorrectAccel(double rpos, double speed, double acc)
        {
            if (acc <= 0.0)
                throw new ArgumentOutOfRangeException("acc", "Acceleration should be positive");

            double range = Math.Abs(rpos) / 360; // in circles
            speed = Math.Abs(speed);
            double tr = speed / acc;
            double ar = tr * speed;
            double nr = range - ar;

            if (nr >= 0)
            {
                return nr / speed + 2 * tr;
            }
            else
            {
                double sr = Math.Sqrt(range / acc);
                return 2 * sr;
            }
        }

        /// <summary>
        /// Подправка ускорения в случае, если на прямом участке изменения скорости скорость привед
        /// бы к превышению расчетного максимального диаметра сканирования
        /// </summary>
        /// <param name="speed">скорость</param>
        /// <param name="_accelIn">ускорение</param>
        /// <param name="rpos">путь перемещения</param>
        /// <param name="_minA">минимально допустимое ускорение</param>
        /// <remarks>ВНИМАНИЕ! Формула ниже подходит в первом приближении, вообще-то для прецезионных расчетов
        /// нужно принимать во внимание не только форму кривой на этапе ускорения-замедления, но еще и возможное
        /// появление участка с постоянной скоростью</remarks>
        public static double LimitAcceleration(double speed, double _accelIn, double rpos, double _minA)
        {
            // The floor _minA applies even when no reduction follows.
            double acceleration = Math.Max(_accelIn, _minA);

            if (rpos == 0) return acceleration;

            int accel_steps = 4; // было = 2, ЗПС с длинной вытяжкой сразу дает сокращение примерно в 4 раза

            // Allows for accel_steps times the ramp distance v²/(2a) each way. When that exceeds
            // the travel, acceleration is raised so the ramps just fit; the formula is inverted,
            // so the new value is speed²·8/rpos.
            double accel_range = accel_steps * 2 * speed * speed / acceleration;

            HWEnv.WriteLine("StartMovementTo AccelRange {0:F3} Range {1:F3} acc {2:F5} speed {3:F5}",
                accel_range, Math.Abs(rpos), acceleration, speed);

            if (accel_range > Math.Abs(rpos))
            {
                double minimal_acceleration = speed * speed / Math.Abs(rpos) * (2 * accel_steps);
                acceleration = Math.Max(minimal_acceleration, _minA);

                HWEnv.WriteLine("Reducing acceleration AccelRange {0:F3} Range {1:F3} " +
                    "old acc {2:F5} speed {3:F6} new accel {4:F5}",
                    accel_range, Math.Abs(rpos), _accelIn, speed, acceleration);
            }
            return acceleration;
        }

        /// <summary>
        /// Degrees covered while ramping between 0 and speed at acc: v²/(2a)·360.
        /// </summary>
        public static double AccAngle(double speed, double acc)
        {
            return speed / acc * speed / 2 * 360;
        }

        /// <summary>
        /// Looks for a position where to start decelerating a scanner 
        /// running at specified speed.
        /// </summary>
        /// <param name="cpos">
        /// Position fo running scanner
        /// (when using motor to calculate scanner decelleration point position
        ///  should match motor position system).
        /// When expecting to get deccelerated scanner starting to deccelerate 
        /// at cpos, this parameter should be set to zero.</param>
        /// <param name="rpos">
        /// Target scanner travel, it should be given with sign, indicating increasing or decreasing
        /// scanner position.
        /// </param>
        /// <param name="speed">Scanner running speed</param>
        /// <param name="acc">Estimated acceleration</param>
        /// <param name="dec">Estimated deceleration</param>
        /// <param name="realspeed">
        /// Returns real scanner speed it will run at, the same as the given one if the target
        /// travel is enough to accelerate scanner to specified speed and then decelerate to full stop,
        /// otherwise will try to use lower speed (provided the travel is not too small).
        /// </param>
        /// <param name="time">Time scanner will try to cover the given travel.</param>
        /// <returns>Position where scanner will pass decceleration point</returns>
        /// <remarks>
        /// This algorithm works properly only for estimated motion acceleration, deceleration and speed schedule.
        /// In reality, values of speed, acceleration and deceleration should be compared to
        /// real values, acquired from motors, also there are may be a trouble reading realtime
        /// position data, these factors may lead to failure.
        /// </remarks>
        public static double DecelerationPosition(double cpos, double rpos, double speed,
            double acc, double dec, out double realspeed, out double time)
        {
            double range = Math.Abs(rpos);

            speed = Math.Abs(speed);
            double ranac = AccAngle(speed, acc);
            double randec = AccAngle(speed, dec);

            if (ranac + randec > range)
            {
                // Peak speed is lowered to the largest value whose acceleration and deceleration
                // ramps exactly fill the travel.
                speed = Math.Sqrt(range / 360 * 2 * acc * dec / (acc + dec));
                ranac = AccAngle(speed, acc);
                randec = AccAngle(speed, dec);
            }

            realspeed = speed;
            time = (range + ranac + randec) / 360 / speed;

            // The result is normalised to [0,360), so a move that wraps past 360° is reported
            // modulo one turn.
            return Norm360(cpos + rpos - WithSign(randec, rpos));
        }

        /// <summary>
        /// DEBUG
        /// </summary>
        public static double DecPos(double cpos, double rpos, double speed, double acc, double dec)
        {
            // Writes into the shared static fields, so concurrent calls overwrite each other's
            // results.
            return DecelerationPosition(cpos, rpos, speed, acc, dec, out RealSpeed, out Time);
        }

        /// <summary>
        /// Normalizes angular value in [0, 360) range
        /// </summary>
        public static double Norm360(double x)
        {
            x = x % 360.0;
            if (x < 0) return x + 360.0;
            else return x;
        }

        /// <summary>
        /// Changes sign of v to match sign of the given variable
        /// </summary>
        public static double WithSign(double v, double sign)
        {
            if (sign >= 0.0)
                return v;
            else
                return -v;
        }

        /// <summary>
        /// Signed difference a−b folded into (−180,180]; for example, a=10 and b=350 give 20.
        /// </summary>
        public static double ShortAnglePath(double a, double b)
        {
            double d = a - b;

            if (d > 180.0) return d - 360.0;
            if (d <= -180.0) return d + 360.0;

            return d;
        }
    }
}
