using System;

namespace SharePointConnector {
    /// <summary>
    /// Implementation of the ATAN2 function
    /// </summary>
    internal sealed class Atan2Function : FunctionBase {
        /// <summary>
        /// The first argument is the x coordinate and the second the y, so Math.Atan2 gets them
        /// as y, x.
        /// </summary>
        public override object Evaluate(object[] args, bool strict) {
            double[] x = new double[1];
            if (!FormulaHelpers.TryConvertToDouble(args[0], x, strict)) {
                return ErrorValue.InvalidValue;
            }
            double[] y = new double[1];
            if (!FormulaHelpers.TryConvertToDouble(args[1], y, strict)) {
                return ErrorValue.InvalidValue;
            }
            // Both coordinates zero give no angle, so a divide by zero error is returned.
            if (x[0] == 0 && y[0] == 0) {
                return ErrorValue.DivideByZero;
            }

            return FormulaHelpers.ToValueOrError(Math.Atan2(y[0], x[0]));
        }

        public override int MaxArgs() {
            return 2;
        }

        public override int MinArgs() {
            return 2;
        }
        
        public override string GetSymbol() {
            return "ATAN2";
        }
    }

}
