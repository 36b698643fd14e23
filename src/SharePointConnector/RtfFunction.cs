using EvdeFen.Sql;

namespace SharePointConnector
{
    /// <summary>
    /// The SQL function RTF(column) ("column!RTF"): the SELECT command already reads such a column
    /// as the RTF text of its rich-text cells (SelectCommand2), so the function hands that value on.
    /// </summary>
    internal class RtfFunction : IFunction
    {
        private readonly string name;
        private readonly FunctionType type;
        private readonly int minArgs;
        private readonly int maxArgs;

        public RtfFunction(string name, FunctionType type, int minArgs, int maxArgs)
        {
            this.name = name;
            this.type = type;
            this.minArgs = minArgs;
            this.maxArgs = maxArgs;
        }

        public object Evaluate(FunctionEvaluationContext ctx, object[] parameters)
        {
            return parameters == null || parameters.Length == 0 ? null : parameters[0];
        }

        public IFunctionArg Prepare(IFunctionArg[] args) { return null; }
        public string GetName() { return name; }
        public int GetReturnDataType() { return type == FunctionType.NUMERIC ? (int)DataType.DOUBLE : (int)DataType.VARCHAR; }
        public int GetMaxArgs() { return maxArgs; }
        public int GetMinArgs() { return minArgs; }
        public bool IsServerSideFunction() { return true; }
        public bool IsAggregateFunction() { return false; }
        public bool IsPreEvaluatable() { return false; }
    }
}
