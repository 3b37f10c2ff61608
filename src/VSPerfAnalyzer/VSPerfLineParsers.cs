/*
 * Chooses which of three line parsers fits a performance report, by trying them on its lines until
 * one accepts. The nested classes wrap the VSPerfParsing parse functions as FSharpFunc values so
 * they can be passed around and returned. LineParserPicker tests them on a single line in a fixed
 * order, and fileSelector runs the picker over the report's lines through SeqModule.TryPick. The
 * first line any parser accepts decides the parser for the whole report. The parser itself is
 * returned, not its result, so the caller applies it to every line.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System.Collections.Generic;
using System;

namespace VSPerfAnalyzer
{
    internal static partial class VSPerfParsing
    {
        internal partial class SampleLineParser
        {
            /// <summary>
            /// Forwards the line to the sampling parse; its option result is what LineParserPicker
            /// checks against null.
            /// </summary>
            public override FSharpOption<Tuple<string, string, double, double>> Invoke(string str)
            {
                return VSPerfParsing.parseSampleLineVs2010(str);
            }
        }

        internal partial class Instrument2012LineParser
        {
            /// <summary>
            /// Forwards the line to the 2012 instrumentation parse, unchanged.
            /// </summary>
            public override FSharpOption<Tuple<string, string, double, double>> Invoke(string str)
            {
                return VSPerfParsing.parseInstrumentLineVs2012(str);
            }
        }

        internal partial class Instrument2010LineParser
        {
            /// <summary>
            /// Forwards the line to the 2010 instrumentation parse, unchanged.
            /// </summary>
            public override FSharpOption<Tuple<string, string, double, double>> Invoke(string str)
            {
                return VSPerfParsing.parseInstrumentLineVs2010(str);
            }
        }

        [global::System.Serializable]
        internal class LineParserPicker : FSharpFunc<string, FSharpOption<FSharpFunc<string, FSharpOption<Tuple<string, string, double, double>>>>>
        {
            internal LineParserPicker() : base()
            {
            }

            /// <summary>
            /// The order is 2010 instrumentation (eight columns), sampling (six), then 2012
            /// instrumentation (five).
            /// </summary>
            public override FSharpOption<FSharpFunc<string, FSharpOption<Tuple<string, string, double, double>>>> Invoke(string str)
            {
                // a wider line also fits the start of a narrower pattern: try the widest first
                FSharpFunc<string, FSharpOption<Tuple<string, string, double, double>>>[] parsers =
                {
                    new VSPerfParsing.Instrument2010LineParser(),
                    new VSPerfParsing.SampleLineParser(),
                    new VSPerfParsing.Instrument2012LineParser()
                };
                foreach (FSharpFunc<string, FSharpOption<Tuple<string, string, double, double>>> parser in parsers)
                {
                    // An F# None is null at runtime, so a non-null result means this parser
                    // accepted the line; the parsed tuple is discarded here.
                    if (parser.Invoke(str) != null)
                    {
                        return FSharpOption<FSharpFunc<string, FSharpOption<Tuple<string, string, double, double>>>>.Some(parser);
                    }
                }
                // Returning None tells TryPick to go on to the next line.
                return null;
            }
        }

        /// <summary>
        /// Pick the line parser of the report: the one that accepts its first recognizable line
        /// </summary>
        /// <param name="inputLines"> The lines of the report</param>
        /// <returns>fsharpoption of the line parser, None when no line is recognized</returns>
        internal static FSharpOption<FSharpFunc<string, FSharpOption<Tuple<string, string, double, double>>>> fileSelector(IEnumerable<string> inputLines)
        {
            // TryPick stops at the first line that yields Some; empty input, or no accepted line
            // at all, gives None.
            return SeqModule.TryPick<string, FSharpFunc<string, FSharpOption<Tuple<string, string, double, double>>>>(new VSPerfParsing.LineParserPicker(), inputLines);
        }
    }
}
