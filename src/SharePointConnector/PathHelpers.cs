namespace SharePointConnector
{
    /// <summary>
    /// Column names made from element paths ("/json/orders/%/items"): D gives the last named step,
    /// J every step below "/json" joined by the separator. With wildcards on, "%" steps are left out.
    /// </summary>
    internal static class PathHelpers
    {
        public static string D(string path, string separator, bool wildcards)
        {
            string[] steps = Steps(path, wildcards);
            return steps.Length == 0 ? "" : steps[steps.Length - 1];
        }

        public static string J(string path, string separator, bool wildcards, bool full)
        {
            string[] steps = Steps(path, wildcards);
            if (!full && steps.Length > 0) return steps[steps.Length - 1];
            return string.Join(separator, steps);
        }

        private static string[] Steps(string path, bool wildcards)
        {
            System.Collections.Generic.List<string> steps = new System.Collections.Generic.List<string>();
            foreach (string step in (path ?? "").Split('/'))
            {
                if (step.Length == 0 || (wildcards && step == JsonStreamBase.WildcardChar)) continue;
                steps.Add(step);
            }
            if (steps.Count > 1 && steps[0] == "json") steps.RemoveAt(0);
            return steps.ToArray();
        }
    }
}
