using System;

namespace SharePointConnector {
    /// <summary>
    /// Implementation of the RANDBETWEEN function
    /// </summary>
    internal sealed class RandBetweenFunction : FunctionBase {
        private Random random = new Random();

        public override object Evaluate(object[] args, bool strict) {
            int[] low = new int[1];
            int[] high = new int[1];

            if (!FormulaHelpers.TryConvertToInt(args[0], low, strict)) {
                return ErrorValue.InvalidValue;
            }
            if (!FormulaHelpers.TryConvertToInt(args[1], high, strict)) {
                return ErrorValue.InvalidValue;
            }
            // A high bound below the low bound is an invalid number error.
            if (high[0] < low[0]) {
                return ErrorValue.InvalidNumber;
            }
            // Both bounds are included in the result, computed in long to avoid overflow;
            // equal bounds give that bound.
            return (int)(low[0] + (long)(random.NextDouble() * ((long)high[0] - low[0] + 1)));
        }

        public override int MaxArgs() {
            return 2;
        }

        public override int MinArgs() {
            return 2;
        }

        public override bool IsVolatile() {
            return true;
        }
        
        public override string GetSymbol() {
            return "RANDBETWEEN";
        }
    }

}
