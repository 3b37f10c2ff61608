using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using VSPerfAnalyzer;

namespace PerfComparison
{
    internal static class TupleClosures
    {
        [Serializable]
        internal class EntryMapAdder : OptimizedClosures.FSharpFunc<FSharpMap<string, Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>, Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, FSharpMap<string, Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>>
        {
            internal EntryMapAdder() {}
            public override FSharpMap<string, Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>> Invoke(FSharpMap<string, Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>> map, Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>> x)
            {
                string f = x.Item1.Item2;
                return MapModule.Add<string, Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>(f, x, map);
            }
        }

        [Serializable]
        internal class KeySelector : FSharpFunc<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, string>
        {
            internal KeySelector() {}
            public override string Invoke(Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>> tupledArg)
            {
                Tuple<string, string, double, double> f = tupledArg.Item1;
                return f.Item2;
            }
        }

        [Serializable]
        internal class IsTailEmpty : FSharpFunc<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, bool>
        {
            internal IsTailEmpty() {}
            public override bool Invoke(Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>> tupledArg)
            {
                FSharpList<Tuple<string, string, double, double>> m = tupledArg.Item2;
                return m.TailOrNull == null;
            }
        }

        [Serializable]
        internal class EsTupleComparer : FSharpFunc<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, int>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Tuple<string, string, double, double> FirstArg;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpList<Tuple<string, string, double, double>> SecondArg;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpList<Tuple<string, string, double, double>> ThirdArg;

            internal EsTupleComparer(Tuple<string, string, double, double> f, FSharpList<Tuple<string, string, double, double>> m, FSharpList<Tuple<string, string, double, double>> s)
            {
                FirstArg = f;
                SecondArg = m;
                ThirdArg = s;
            }

            public override int Invoke(Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>> tupledArg)
            {
                Tuple<string, string, double, double> f = tupledArg.Item1;
                FSharpList<Tuple<string, string, double, double>> m = tupledArg.Item2;
                FSharpList<Tuple<string, string, double, double>> s = tupledArg.Item3;
                return VSPerfFunctions.compareEsTuple(this.FirstArg, this.SecondArg, this.ThirdArg, f, m, s);
            }
        }

        [Serializable]
        internal class PartialCompareFactory : FSharpFunc<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, FSharpFunc<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, int>>
        {
            internal PartialCompareFactory() {}
            public override FSharpFunc<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, int> Invoke(Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>> tupledArg)
            {
                Tuple<string, string, double, double> f = tupledArg.Item1;
                FSharpList<Tuple<string, string, double, double>> m = tupledArg.Item2;
                FSharpList<Tuple<string, string, double, double>> s = tupledArg.Item3;
                return new TupleClosures.EsTupleComparer(f, m, s);
            }
        }

        [Serializable]
        internal class CurriedComparerAdapter : OptimizedClosures.FSharpFunc<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, int>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, FSharpFunc<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, int>> Inner;

            internal CurriedComparerAdapter(FSharpFunc<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, FSharpFunc<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, int>> f)
            {
                this.Inner = f;
            }

            public override int Invoke(Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>> x, Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>> y)
            {
                return FSharpFunc<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>.InvokeFast<int>(this.Inner, y, x);
            }
        }

        [Serializable]
        internal class SecondItemSelector : FSharpFunc<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, string>
        {
            internal SecondItemSelector() {}
            public override string Invoke(Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>> tupledArg)
            {
                Tuple<string, string, double, double> f = tupledArg.Item1;
                return f.Item2;
            }
        }

        [Serializable]
        internal class ThirdItemSelector : FSharpFunc<Tuple<string, string, double, double>, double>
        {
            internal ThirdItemSelector() {}
            public override double Invoke(Tuple<string, string, double, double> tupledArg)
            {
                double s = tupledArg.Item3;
                return s;
            }
        }
    }
}
