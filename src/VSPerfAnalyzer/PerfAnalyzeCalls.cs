/*
 * Parses a profiler stack-block file once in the constructor and keeps three views of the parsed
 * entries: an immutable map for the lookup methods, a filtered key sequence and a sorted key
 * sequence. Each entry is a triple of a function record plus caller and callee lists, and each
 * record is a (string, string, double, double) tuple. Lookups by name go through the map and throw
 * KeyNotFoundException when the name is absent.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using PerfComparison;

namespace VSPerfAnalyzer {
    public class PerfCallerCalleeAnalyzer {
        public PerfCallerCalleeAnalyzer(string filename) {
            IEnumerable<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>> myStacksSeq = VSPerfParsing.ParseStackBlocks(System.IO.File.ReadLines(filename));
            // Folds each parsed entry into an initially empty immutable F# map; the fold step
            // chooses the key.
            myMap = SeqModule.Fold(new TupleClosures.EntryMapAdder(),
                MapModule.Empty<string, Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>(),
                myStacksSeq);
            // Lazy: the filter and the projection run again each time this sequence is enumerated.
            findEmptyCallers = SeqModule.Map(new TupleClosures.KeySelector(),
                SeqModule.Filter(new TupleClosures.HasNoCallers(), myStacksSeq));

            // Copied into an array so it can be sorted in place; this sort is not stable, so equal
            // entries may come out in any order.
            var pairs = SeqModule.ToArray(myStacksSeq);
            var compare = new TupleClosures.PartialCompareFactory();
            // Perform sort
            ArrayModule.SortInPlaceWith(new TupleClosures.CurriedComparerAdapter(compare), pairs);

            getTopCallees = SeqModule.Map(new TupleClosures.SecondItemSelector(), SeqModule.ReadOnly(pairs));
        }

        public Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>> Find(string s) { return MapModule.Find(s, myMap); }

        public IEnumerable<string> FindPotentialThreads { get { return findEmptyCallers; } }

        internal FSharpMap<string, Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>> myMap;

        internal IEnumerable<string> findEmptyCallers;
        
        /// <summary>
        /// Produce top list and information pertaining to the callee
        /// </summary>
        public FSharpList<Tuple<string, string, double, double>> FindCallees(string s) { 
            var tup = MapModule.Find(s, myMap);
            var callees = tup.Item3;
            // SortBy orders ascending by the selected field, so reversing the result gives largest
            // first.
            var sortedCallees = ListModule.SortBy(new TupleClosures.ThirdItemSelector(), callees);
            return ListModule.Reverse(sortedCallees);
        }

        public FSharpList<Tuple<string, string, double, double>> FindCallers(string s) { 
            // Returns the stored caller list as is, with no sorting.
            var callee = MapModule.Find(s, myMap);
            return callee.Item2;
        }

        public bool IsEmpty { get { return myMap.IsEmpty; } }

        public IEnumerable<string> TopCallees { get { return getTopCallees; } }

        internal IEnumerable<string> getTopCallees;
    }
}
