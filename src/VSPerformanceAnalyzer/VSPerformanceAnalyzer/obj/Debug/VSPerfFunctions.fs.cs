/*
 * Supplies small function objects for entries made of a root record (two strings and two doubles),
 * a list of caller records and a list of callee records. F# collection functions can use them to
 * index entries into a map by the root's second string, to keep entries that have no callers, and
 * to order entries through VSPerfFunctions.compareEsTuple. Comparison is curried:
 * PartialCompareFactory captures the first entry in an EsTupleComparer, and CurriedComparerAdapter
 * wraps such a factory so both entries can be passed in one call. The only state is the entry each
 * EsTupleComparer and the factory each adapter holds.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using VSPerfAnalyzer;

namespace PerfComparison
{
    internal static class TupleClosures
    {
        /// <summary>
        /// Builds a map from entries one at a time: takes the map so far and one entry, and returns
        /// the map with that entry added.
        /// </summary>
        [Serializable]
        internal class EntryMapAdder : OptimizedClosures.FSharpFunc<FSharpMap<string, Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>, Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, FSharpMap<string, Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>>
        {
            internal EntryMapAdder() {}
            /// <summary>
            /// The accumulator comes first and the element second, the shape List.fold expects of
            /// its folder.
            /// </summary>
            public override FSharpMap<string, Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>> Invoke(FSharpMap<string, Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>> map, Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>> x)
            {
                // Keyed by the root record's second string. MapModule.Add returns a new map and
                // replaces any existing binding for the key, so when two entries share that string
                // the one added later wins.
                return MapModule.Add<string, Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>(x.Item1.Item2, x, map);
            }
        }

        /// <summary>
        /// Projects an entry to the root record's second string, the same key EntryMapAdder uses.
        /// </summary>
        [Serializable]
        internal class KeySelector : FSharpFunc<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, string>
        {
            internal KeySelector() {}
            public override string Invoke(Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>> tupledArg)
            {
                return tupledArg.Item1.Item2;
            }
        }

        [Serializable]
        internal class HasNoCallers : FSharpFunc<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, bool>
        {
            internal HasNoCallers() {}
            public override bool Invoke(Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>> tupledArg)
            {
                // An F# list's TailOrNull is null only for the empty list, so this is true exactly
                // when the callers list has no elements. The callees list is not looked at.
                return tupledArg.Item2.TailOrNull == null;
            }
        }

        /// <summary>
        /// Second stage of the curried comparison. It holds the three parts of the first entry and
        /// compares them with the entry passed to Invoke.
        /// </summary>
        [Serializable]
        internal class EsTupleComparer : FSharpFunc<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, int>
        {
            /// <summary>
            /// Root, Callers and Callees are set once by the constructor from the first entry and
            /// are only read in Invoke.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Tuple<string, string, double, double> Root;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpList<Tuple<string, string, double, double>> Callers;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpList<Tuple<string, string, double, double>> Callees;

            internal EsTupleComparer(Tuple<string, string, double, double> root, FSharpList<Tuple<string, string, double, double>> callers, FSharpList<Tuple<string, string, double, double>> callees)
            {
                Root = root;
                Callers = callers;
                Callees = callees;
            }

            public override int Invoke(Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>> tupledArg)
            {
                // The captured entry fills the first three arguments and the argument's parts fill
                // the last three, so the result is compareEsTuple of the first entry against the
                // second.
                return VSPerfFunctions.compareEsTuple(this.Root, this.Callers, this.Callees, tupledArg.Item1, tupledArg.Item2, tupledArg.Item3);
            }
        }

        /// <summary>
        /// First stage: given one entry, it returns a function that waits for the second. Each call
        /// copies the entry's three parts into a new EsTupleComparer.
        /// </summary>
        [Serializable]
        internal class PartialCompareFactory : FSharpFunc<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, FSharpFunc<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, int>>
        {
            internal PartialCompareFactory() {}
            public override FSharpFunc<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, int> Invoke(Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>> tupledArg)
            {
                return new TupleClosures.EsTupleComparer(tupledArg.Item1, tupledArg.Item2, tupledArg.Item3);
            }
        }

        /// <summary>
        /// Lets a curried comparer be called with both entries at once, through the two-argument
        /// Invoke of OptimizedClosures.FSharpFunc.
        /// </summary>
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
                // The arguments reach Inner in the order y, then x. For example, Invoke(a, b)
                // evaluates Inner applied to b and then to a, so the result is b compared against
                // a, not a against b.
                return FSharpFunc<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>.InvokeFast<int>(this.Inner, y, x);
            }
        }

        /// <summary>
        /// Same projection as KeySelector: the root record's second string.
        /// </summary>
        [Serializable]
        internal class SecondItemSelector : FSharpFunc<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>, string>
        {
            internal SecondItemSelector() {}
            public override string Invoke(Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>> tupledArg)
            {
                return tupledArg.Item1.Item2;
            }
        }

        /// <summary>
        /// Takes a single record rather than a whole entry and returns its first double, the third
        /// tuple field.
        /// </summary>
        [Serializable]
        internal class ThirdItemSelector : FSharpFunc<Tuple<string, string, double, double>, double>
        {
            internal ThirdItemSelector() {}
            public override double Invoke(Tuple<string, string, double, double> tupledArg)
            {
                return tupledArg.Item3;
            }
        }
    }
}
