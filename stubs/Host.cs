// Stand-in for the host CAD program: loads the proxy's assembly, creates the subassembly and
// calls its four methods. It handles no exceptions, so a failure ends it with a non-zero exit.
using System;
using System.Reflection;

static class Host
{
    static void Main(string[] args)
    {
        Type subassemblyType = Assembly.LoadFrom(args[0]).GetType("Subassembly.CH_DE_Graben_unverbaut_gemaess_EN1610_V2020", true);
        object subassembly = Activator.CreateInstance(subassemblyType);
        foreach (string method in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
            subassemblyType.GetMethod(method).Invoke(subassembly, null);
    }
}
