using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace VSPerfAnalyzer
{
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static class VSPerfFunctions
    {
        /// <summary>
        /// Compare two blocks by the exclusive value of their root ("Es": exclusive samples), as compare does
        /// </summary>
        internal static int compareEsTuple(Tuple<string, string, double, double> root1, FSharpList<Tuple<string, string, double, double>> callers1, FSharpList<Tuple<string, string, double, double>> callees1, Tuple<string, string, double, double> root2, FSharpList<Tuple<string, string, double, double>> callers2, FSharpList<Tuple<string, string, double, double>> callees2)
        {
            // Only the roots' exclusive values (Item4) are compared; the caller and callee lists
            // are ignored, so blocks with equal exclusive values compare as 0.
            return LanguagePrimitives.HashCompare.GenericComparisonIntrinsic<double>(root1.Item4, root2.Item4);
        }
    }
}
