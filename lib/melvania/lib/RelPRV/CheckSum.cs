/*
 * Folds ints and string characters into a running sum, multiplying it by a fixed constant before
 * each addition, so the input order changes Value.
 */
namespace melvania.lib.RelPRV {
    public class CheckSum {
        static int multiplier = 66307;
        int sum;

        public CheckSum() {
        }

        public int Value {
            get {
                return sum;
            }
        }

        public void Inc(int n1) {
            // Starting from zero, Inc(1) gives 1, then Inc(2) gives 1*66307+2 = 66309.
            sum = sum * multiplier + n1;
        }
        public void Inc(string str) {
            foreach (char c in str) {
                sum = sum * multiplier + (int)c;
            }
        }
    }
}
