/*
 * Groups comma-separated report lines into blocks, each made of one "Root" entry and the "Caller"
 * and "Callee" entries that follow it. ParseStackBlocks gets a line parser from fileSelector and
 * folds every line through StackStepFactoryFunc and ParseStackStepFunc into ProcessParseStep,
 * which carries the finished blocks plus the block still being built. Each line parser matches a
 * fixed-column regex with MatchCsvFields, which reads the capture groups through the lazy
 * CaptureValueSequence. The parser then keeps the first two text columns and turns the last two
 * columns into doubles with ParseLocalizedDouble. Each parsed entry is a tuple of kind, text and
 * two numbers.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System;
using System.IO;

namespace VSPerfAnalyzer
{
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static partial class VSPerfParsing
    {
        /// <summary>
        /// Wraps a GroupCollection so that each Invoke returns a new enumerator over it; it is the
        /// "create" step handed to EnumerateFromFunctions in CaptureValueSequence.GenerateNext.
        /// </summary>
        [global::System.Serializable]
        internal class GroupEnumeratorFunc : FSharpFunc<Unit, IEnumerator>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)] public GroupCollection inputSequence;

            internal GroupEnumeratorFunc(GroupCollection inputSequence) : base()
            {
                this.inputSequence = inputSequence;
            }

            public override IEnumerator Invoke(Unit unitVar)
            {
                return inputSequence.GetEnumerator();
            }
        }

        /// <summary>
        /// The "advance" step for EnumerateFromFunctions: it moves the non-generic group enumerator
        /// on and reports whether another group exists.
        /// </summary>
        [global::System.Serializable]
        internal class MoveNextFunc : FSharpFunc<IEnumerator, bool>
        {
            internal MoveNextFunc() : base()
            {
            }

            public override bool Invoke(IEnumerator enumerator)
            {
                return enumerator.MoveNext();
            }
        }

        /// <summary>
        /// The "current" step for EnumerateFromFunctions; the cast is needed because a non-generic
        /// IEnumerator exposes Current as object, while the GroupCollection enumerator yields Group
        /// instances.
        /// </summary>
        [global::System.Serializable]
        internal class CurrentGroupFunc : FSharpFunc<IEnumerator, Group>
        {
            internal CurrentGroupFunc() : base()
            {
            }

            public override Group Invoke(IEnumerator enumerator)
            {
                return (Group)enumerator.Current;
            }
        }

        /// <summary>
        /// Lazy sequence of the Value of every capture group of sourceMatch, in group order,
        /// starting with group 0, which holds the whole match. It is a resumable state machine:
        /// each GenerateNext call either yields one value or finishes, and stateIndex records where
        /// to resume.
        /// </summary>
        internal sealed class CaptureValueSequence : GeneratedSequenceBase<string>
        {
            public Match sourceMatch;
            public Group currentGroup;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)] public IEnumerator<Group> @enum;
            /// <summary>
            /// 0 means not started, 1 means the group enumerator has just been created, 2 means a
            /// value has just been yielded, and 3 means finished with the enumerator disposed.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)] public int stateIndex;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)] public string current;

            public CaptureValueSequence(Match sourceMatch, Group currentGroup, IEnumerator<Group> @enum, int stateIndex, string current) : base()
            {
                this.sourceMatch = sourceMatch;
                this.currentGroup = currentGroup;
                this.@enum = @enum;
                this.stateIndex = stateIndex;
                this.current = current;
            }

            /// <summary>
            /// Returns 1 when a value has been placed in current, and 0 when the sequence is
            /// finished; once finished, further calls keep returning 0.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<string> next)
            {
                if (this.stateIndex == 3)
                {
                    this.current = null;
                    return 0;
                }
                // State 1 is set and moved past within the same call, so the resume paths are
                // state 0 (create the enumerator) and state 2 (drop the last group and advance).
                if (this.stateIndex != 1)
                {
                    if (this.stateIndex == 2)
                    {
                        this.currentGroup = null;
                    }
                    else
                    {
                        // The Groups collection is read only on the first call, so a sequence
                        // created with state 0 starts from group 0 of the match.
                        GroupCollection groups = this.sourceMatch.Groups;
                        this.@enum = RuntimeHelpers.EnumerateFromFunctions<IEnumerator, Group>(
                            new VSPerfParsing.GroupEnumeratorFunc(groups),
                            new VSPerfParsing.MoveNextFunc(),
                            new VSPerfParsing.CurrentGroupFunc()).GetEnumerator();
                        this.stateIndex = 1;
                    }
                    // On success the group is kept and its Value is yielded; state 2 makes the
                    // next call continue from this point.
                    if (this.@enum.MoveNext())
                    {
                        this.currentGroup = this.@enum.Current;
                        this.stateIndex = 2;
                        this.current = this.currentGroup.Value;
                        return 1;
                    }
                }
                // Reached when the groups run out: the enumerator is disposed and nulled so that
                // Close and CheckClose see nothing left to release.
                this.stateIndex = 3;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<Group>>(this.@enum);
                this.@enum = null;
                this.current = null;
                return 0;
            }

            /// <summary>
            /// Releases the group enumerator when enumeration stops early; it loops until
            /// stateIndex is 3 and rethrows afterwards any exception raised by Dispose.
            /// </summary>
            public override void Close()
            {
                Exception ex = null;
                while (this.stateIndex != 3)
                {
                    try
                    {
                        // In state 0 no enumerator exists yet, so only the state and current are
                        // reset; stateIndex is set to 3 before Dispose so that a throwing Dispose
                        // still ends the loop.
                        if (this.stateIndex != 0)
                        {
                            this.stateIndex = 3;
                            LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<Group>>(this.@enum);
                        }
                        this.stateIndex = 3;
                        this.current = null;
                    }
                    catch (Exception _exn)
                    {
                        // A non-Exception object thrown from other code arrives wrapped in
                        // RuntimeWrappedException; the wrapped object is unwrapped so that the
                        // rethrow carries the original exception.
                        global::System.Runtime.CompilerServices.RuntimeWrappedException wrapped = _exn as global::System.Runtime.CompilerServices.RuntimeWrappedException;
                        ex = wrapped != null ? (Exception)wrapped.WrappedException : _exn;
                    }
                }
                if (ex != null)
                {
                    throw ex;
                }
            }

            /// <summary>
            /// Tells the sequence base whether Close has work to do, which is only in states 1 and
            /// 2, where an enumerator may be open.
            /// </summary>
            public override bool CheckClose
            {
                get
                {
                    switch (this.stateIndex)
                    {
                        case 0:
                        case 3:
                            return false;
                        default:
                            return true;
                    }
                }
            }

            public override string LastGenerated
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.current;
                }
            }

            /// <summary>
            /// Each new enumeration gets its own instance in state 0 over the same Match, so
            /// enumerating the sequence twice reads the groups again from the start.
            /// </summary>
            [DebuggerNonUserCode]
            public override IEnumerator<string> GetFreshEnumerator()
            {
                return new VSPerfParsing.CaptureValueSequence(this.sourceMatch, null, null, 0, null);
            }
        }

        [global::System.Serializable]
        internal partial class SampleLineParser : FSharpFunc<string, FSharpOption<Tuple<string, string, double, double>>>
        {
            /// <summary>
            /// Has the same string-to-optional-four-tuple shape as parseSampleLineVs2010, so an
            /// instance fits the line-parser slot that StackStepFactoryFunc and ProcessParseStep
            /// take.
            /// </summary>
            internal SampleLineParser()
                : base()
            {
            }
        }

        [global::System.Serializable]
        internal partial class Instrument2012LineParser : FSharpFunc<string, FSharpOption<Tuple<string, string, double, double>>>
        {
            internal Instrument2012LineParser()
                : base()
            {
            }
        }

        [global::System.Serializable]
        internal partial class Instrument2010LineParser : FSharpFunc<string, FSharpOption<Tuple<string, string, double, double>>>
        {
            internal Instrument2010LineParser()
                : base()
            {
            }
        }

        /// <summary>
        /// Folder for a single line: it holds the line parser and the fold state captured by
        /// StackStepFactoryFunc and, when given a line, hands all of them to ProcessParseStep.
        /// </summary>
        [global::System.Serializable]
        internal class ParseStackStepFunc : FSharpFunc<string, Tuple<FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>, Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>>
        {
            public FSharpOption<FSharpFunc<string, FSharpOption<Tuple<string, string, double, double>>>> parserFunc;

            /// <summary>
            /// Blocks completed so far, each a (root, callers, callees) triple; the newest block is
            /// at the head.
            /// </summary>
            public FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>> result;

            /// <summary>
            /// Block under construction as (root option, callers, callees); a root of None means no
            /// "Root" line has been seen yet.
            /// </summary>
            public Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>> inwork;

            internal ParseStackStepFunc(FSharpOption<FSharpFunc<string, FSharpOption<Tuple<string, string, double, double>>>> parserFunc, FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>> result, Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>> inwork) : base()
            {
                this.parserFunc = parserFunc;
                this.result = result;
                this.inwork = inwork;
            }

            public override Tuple<FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>, Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>> Invoke(string x)
            {
                // The in-progress triple is taken apart because ProcessParseStep receives root,
                // callers and callees as separate arguments.
                return VSPerfParsing.ProcessParseStep(parserFunc, result, inwork.Item1, inwork.Item2, inwork.Item3, x);
            }
        }

        /// <summary>
        /// Curried folder for SeqModule.Fold: applied to the current (blocks, in-progress) state,
        /// it returns a ParseStackStepFunc that takes the next line and returns the new state.
        /// </summary>
        [global::System.Serializable]
        internal class StackStepFactoryFunc : FSharpFunc<Tuple<FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>, Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>, FSharpFunc<string, Tuple<FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>, Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>>>
        {
            public FSharpOption<FSharpFunc<string, FSharpOption<Tuple<string, string, double, double>>>> parserFunc;

            internal StackStepFactoryFunc(FSharpOption<FSharpFunc<string, FSharpOption<Tuple<string, string, double, double>>>> parserFunc) : base()
            {
                this.parserFunc = parserFunc;
            }

            public override FSharpFunc<string, Tuple<FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>, Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>> Invoke(Tuple<FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>, Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>> tupledArg)
            {
                FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>> result = tupledArg.Item1;
                Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>> inwork = tupledArg.Item2;
                // A new step object is built for each line, so state passes from line to line only
                // through the tuple returned by ProcessParseStep.
                return new VSPerfParsing.ParseStackStepFunc(parserFunc, result, inwork);
            }
        }

        /// <summary>
        /// Moves the block state on by one line. parserFunc must be Some, because its Value is read
        /// at once; ParseStackBlocks only calls this when fileSelector returned Some. Entries are
        /// added with Cons, so callers, callees and blocks end up newest first.
        /// </summary>
        internal static Tuple<FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>, Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>> ProcessParseStep(FSharpOption<FSharpFunc<string, FSharpOption<Tuple<string, string, double, double>>>> parserFunc, FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>> blocks, FSharpOption<Tuple<string, string, double, double>> root, FSharpList<Tuple<string, string, double, double>> callers, FSharpList<Tuple<string, string, double, double>> callees, string line)
        {
            FSharpOption<Tuple<string, string, double, double>> result = parserFunc.Value.Invoke(line);
            if (result != null)
            {
                // First "Root": start a block with empty lists. Any Caller or Callee lines
                // gathered while root was None are dropped here. Example: lines Caller A, Root R,
                // Callee B give the state (R, [], [B]).
                if (global::System.String.Equals(result.Value.Item1, "Root") && LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<FSharpOption<Tuple<string, string, double, double>>>(root, null))
                {
                    return new Tuple<FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>, Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>(blocks, new Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>(result, FSharpList<Tuple<string, string, double, double>>.Empty, FSharpList<Tuple<string, string, double, double>>.Empty));
                }
            }
            // A line the parser rejects is printed as "Skipping <line>" and the state comes back
            // unchanged.
            if (result == null)
            {
                PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("Skipping %s\n")).Invoke(line);
                return new Tuple<FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>, Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>(blocks, new Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>(root, callers, callees));
            }
            // Later "Root": the current block is pushed onto blocks and a new one starts.
            // root.Value is safe here because the None case was handled above.
            if (global::System.String.Equals(result.Value.Item1, "Root"))
            {
                return new Tuple<FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>, Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>(FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>.Cons(new Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>(root.Value, callers, callees), blocks), new Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>(result, FSharpList<Tuple<string, string, double, double>>.Empty, FSharpList<Tuple<string, string, double, double>>.Empty));
            }
            // Caller entries are prepended, so after Caller A then Caller B the list is [B; A].
            if (global::System.String.Equals(result.Value.Item1, "Caller"))
            {
                return new Tuple<FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>, Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>(blocks, new Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>(root, FSharpList<Tuple<string, string, double, double>>.Cons(result.Value, callers), callees));
            }
            // Callee entries gather in the same reversed order as callers.
            if (global::System.String.Equals(result.Value.Item1, "Callee"))
            {
                return new Tuple<FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>, Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>(blocks, new Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>(root, callers, FSharpList<Tuple<string, string, double, double>>.Cons(result.Value, callees)));
            }
            // A line that parses but has a kind other than Root, Caller or Callee leaves the state
            // unchanged, without the "Skipping" message.
            return new Tuple<FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>, Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>(blocks, new Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>(root, callers, callees));
        }

        /// <summary>
        /// Parses with the current culture and default integer style; any failure, including null
        /// or overflow, gives None.
        /// </summary>
        internal static FSharpOption<int> TryParseInt(string str)
        {
            int f = 0;
            if (int.TryParse(str, out f))
            {
                return FSharpOption<int>.Some(f);
            }
            return null;
        }

        /// <summary>
        /// Uses the current culture, so a separator like "," versus "." is read according to the
        /// machine's culture settings.
        /// </summary>
        internal static FSharpOption<double> TryParseDouble(string str)
        {
            double f = 0d;
            if (double.TryParse(str, out f))
            {
                return FSharpOption<double>.Some(f);
            }
            return null;
        }

        /// <summary>
        /// Accepts a comma as the decimal separator no matter what culture the machine uses:
        /// "\"12,5\"" has its quotes removed, becomes "12.5" and parses to 12.5.
        /// </summary>
        internal static FSharpOption<double> ParseLocalizedDouble(string str)
        {
            // Every comma becomes a dot, so a value holding both group and decimal separators,
            // such as "1,234.5", turns into "1.234.5" and fails to parse.
            string unquoted = str.Replace("\"", "").Replace(',', '.');
            double value = 0d;
            // The invariant culture makes "." the only decimal separator, and NumberStyles.Float
            // allows sign, exponent and surrounding whitespace but not thousands separators.
            if (Double.TryParse(unquoted, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return FSharpOption<double>.Some(value);
            }
            return null;
        }

        /// <summary>
        /// Get the matches of a regex remove the head which is the sting itself
        /// </summary>
        /// <param name="regex"> The Regular Expression in string format</param>
        /// <param name="str"> The string to be searched using te regex</param>
        /// <returns>fsharpoption of an fsharplist of matched strings</returns>
        internal static FSharpOption<FSharpList<string>> MatchCsvFields(String regex, String str)
        {
            // The regex is compiled again on every call; a regex that finds no match at all gives
            // None, but a match that is shorter than the whole string still counts.
            Match match = new Regex(regex).Match(str);
            if (match.Success)
            {
                // The sequence yields one value for each group, and a group that did not take part
                // in the match yields an empty string, so the list length is the number of groups
                // in the pattern plus one.
                IEnumerable<string> source = new VSPerfParsing.CaptureValueSequence(match, null, null, 0, null);
                // ToList forces the lazy sequence; Tail drops group 0, leaving only the
                // capture-group values in column order.
                return FSharpOption<FSharpList<string>>.Some(ListModule.Tail(SeqModule.ToList(source)));
            }
            return null;
        }

        /// <summary>
        /// Expects exactly six columns: text, text, two digit-only columns, then two numeric
        /// columns. Returns (column 1, column 2, column 5, column 6), with quotes removed from the
        /// text columns and commas read as decimal points. Example: Root,"f(x)",3,4,"1,5",2 gives
        /// ("Root", "f(x)", 1.5, 2.0).
        /// </summary>
        internal static FSharpOption<Tuple<string, string, double, double>> parseSampleLineVs2010(string str)
        {
            // A column is either a quoted string in which "" stands for a literal quote, or a run
            // of non-comma characters. The pattern is anchored only at the start, so extra text
            // after the sixth column does not stop the match.
            FSharpOption<FSharpList<string>> matchresult = MatchCsvFields("^(\"(?:[^\"]|\"\")*\"|[^,]*),(\"(?:[^\"]|\"\")*\"|[^,]*),(\\d{1,12}),(\\d{1,12}),(\"(?:[^\"]|\"\")*\"|[^,]*),(\"(?:[^\"]|\"\")*\"|[^,]*)",
                str);
            // Each TailOrNull.TailOrNull test checks that enough columns remain; the F# empty list
            // has a null TailOrNull, so the chain ends at the right list length.
            if (matchresult != null && matchresult.Value.TailOrNull != null)
            {
                FSharpList<string> origstr = matchresult.Value;
                // Every double quote is removed, including doubled ones, so "a""b" becomes ab.
                FSharpOption<string> nextBit = FSharpOption<string>.Some(origstr.HeadOrDefault.Replace("\"", ""));
                if (nextBit != null && origstr.TailOrNull.TailOrNull != null)
                {
                    FSharpList<string> nextStr = origstr.TailOrNull;
                    FSharpOption<string> nextBit2 = FSharpOption<string>.Some(nextStr.HeadOrDefault.Replace("\"", ""));
                    if (nextBit2 != null && nextStr.TailOrNull.TailOrNull != null)
                    {
                        FSharpList<string> nextStr2 = nextStr.TailOrNull;
                        if (nextStr2.TailOrNull.TailOrNull != null)
                        {
                            FSharpList<string> nextStr3 = nextStr2.TailOrNull;
                            if (nextStr3.TailOrNull.TailOrNull != null)
                            {
                                FSharpList<string> nextStr4 = nextStr3.TailOrNull;
                                FSharpOption<double> nextBit5 = ParseLocalizedDouble(nextStr4.HeadOrDefault);
                                if (nextBit5 != null && nextStr4.TailOrNull.TailOrNull != null)
                                {
                                    FSharpList<string> nextStr5 = nextStr4.TailOrNull;
                                    FSharpOption<double> nextBit6 = ParseLocalizedDouble(nextStr5.HeadOrDefault);
                                    // Requiring that the remainder after column 6 has no further
                                    // tail ensures exactly six columns were captured.
                                    if (nextBit6 != null && nextStr5.TailOrNull.TailOrNull == null)
                                    {
                                        return FSharpOption<Tuple<string, string, double, double>>.Some(new Tuple<string, string, double, double>(nextBit.Value, nextBit2.Value, nextBit5.Value, nextBit6.Value));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Reached when the regex fails, the column count is wrong or either numeric column
            // does not parse.
            return null;
        }

        /// <summary>
        /// Expects exactly five columns: text, text, one digit-only column, then two numeric
        /// columns. Returns (column 1, column 2, column 4, column 5) and otherwise works like
        /// parseSampleLineVs2010.
        /// </summary>
        internal static FSharpOption<Tuple<string, string, double, double>> parseInstrumentLineVs2012(string str)
        {
            FSharpOption<FSharpList<string>> matchresult = MatchCsvFields("^(\"(?:[^\"]|\"\")*\"|[^,]*),(\"(?:[^\"]|\"\")*\"|[^,]*),(\\d{1,12}),(\"(?:[^\"]|\"\")*\"|[^,]*),(\"(?:[^\"]|\"\")*\"|[^,]*)",
                str);
            FSharpList<string> origstr;
            // The lists are assigned inside the conditions so that each length check and the list
            // it tests stay together.
            if (matchresult != null && (origstr = matchresult.Value).TailOrNull != null)
            {
                FSharpOption<string> nextBit = FSharpOption<string>.Some(origstr.HeadOrDefault.Replace("\"", ""));
                FSharpList<string> nextStr;
                FSharpList<string> nextStr2;
                FSharpList<string> nextStr3;
                if (nextBit != null && (nextStr = origstr.TailOrNull).TailOrNull != null)
                {
                    FSharpOption<string> nextBit2 = FSharpOption<string>.Some(nextStr.HeadOrDefault.Replace("\"", ""));
                    if (nextBit2 != null && (nextStr2 = nextStr.TailOrNull).TailOrNull != null)
                    {
                        if ((nextStr3 = nextStr2.TailOrNull).TailOrNull != null)
                        {
                            FSharpOption<double> nextBit4 = ParseLocalizedDouble(nextStr3.HeadOrDefault);
                            if (nextBit4 != null && nextStr3.TailOrNull.TailOrNull != null)
                            {
                                FSharpList<string> nextStr4 = nextStr3.TailOrNull;
                                FSharpOption<double> nextBit5 = ParseLocalizedDouble(nextStr4.HeadOrDefault);
                                if (nextBit5 != null && nextStr4.TailOrNull.TailOrNull == null)
                                {
                                    // Reached only when columns 4 and 5 both parse and nothing
                                    // follows column 5.
                                    return FSharpOption<Tuple<string, string, double, double>>.Some(new Tuple<string, string, double, double>(nextBit.Value, nextBit2.Value, nextBit4.Value, nextBit5.Value));
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Expects exactly eight columns: text, text, four digit-only columns, then two numeric
        /// columns. Returns (column 1, column 2, column 7, column 8); the four digit columns are
        /// checked by the regex but are not returned.
        /// </summary>
        internal static FSharpOption<Tuple<string, string, double, double>> parseInstrumentLineVs2010(string str)
        {
            FSharpOption<FSharpList<string>> matchresult = MatchCsvFields(
                "^(\"(?:[^\"]|\"\")*\"|[^,]*),(\"(?:[^\"]|\"\")*\"|[^,]*),(\\d{1,12}),(\\d{1,12}),(\\d{1,12}),(\\d{1,12}),(\"(?:[^\"]|\"\")*\"|[^,]*),(\"(?:[^\"]|\"\")*\"|[^,]*)",
                str);
            FSharpList<string> origstr;
            if (matchresult != null && (origstr = matchresult.Value).TailOrNull != null)
            {
                FSharpOption<string> nextBit = FSharpOption<string>.Some(origstr.HeadOrDefault.Replace("\"", ""));
                FSharpList<string> nextStr;
                FSharpList<string> nextStr2;
                FSharpList<string> nextStr3;
                FSharpList<string> nextStr4;
                FSharpList<string> nextStr5;
                FSharpList<string> nextStr6;
                if (nextBit != null && (nextStr = origstr.TailOrNull).TailOrNull != null)
                {
                    FSharpOption<string> nextBit2 = FSharpOption<string>.Some(nextStr.HeadOrDefault.Replace("\"", ""));
                    if (nextBit2 != null && (nextStr2 = nextStr.TailOrNull).TailOrNull != null)
                    {
                        if ((nextStr3 = nextStr2.TailOrNull).TailOrNull != null)
                        {
                            if ((nextStr4 = nextStr3.TailOrNull).TailOrNull != null)
                            {
                                if ((nextStr5 = nextStr4.TailOrNull).TailOrNull != null)
                                {
                                    if ((nextStr6 = nextStr5.TailOrNull).TailOrNull != null)
                                    {
                                        // nextStr6 starts at column 7, the first of the two
                                        // columns read as numbers.
                                        FSharpOption<double> nextBit7 = ParseLocalizedDouble(nextStr6.HeadOrDefault);
                                        if (nextBit7 != null && nextStr6.TailOrNull.TailOrNull != null)
                                        {
                                            FSharpList<string> nextStr7 = nextStr6.TailOrNull;
                                            FSharpOption<double> nextBit8 = ParseLocalizedDouble(nextStr7.HeadOrDefault);
                                            // Column 8 must parse and must be the last column
                                            // captured.
                                            if (nextBit8 != null && nextStr7.TailOrNull.TailOrNull == null)
                                            {
                                                return FSharpOption<Tuple<string, string, double, double>>.Some(new Tuple<string, string, double, double>(nextBit.Value, nextBit2.Value, nextBit7.Value, nextBit8.Value));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Turns a whole report into blocks of (root entry, callers, callees), newest block first,
        /// with each block's lists also newest first. Returns an empty list when fileSelector
        /// offers no parser or when no "Root" line ever parses.
        /// </summary>
        internal static FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>> ParseStackBlocks(IEnumerable<string> inputLines)
        {
            // inputLines is passed to fileSelector to choose the line parser and is then read in
            // full again by the fold.
            FSharpOption<FSharpFunc<string, FSharpOption<Tuple<string, string, double, double>>>> fOption = fileSelector(inputLines);
            if (fOption == null)
            {
                return FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>.Empty;
            }

            // The factory captures the chosen parser once, and every fold step uses it.
            StackStepFactoryFunc func = new VSPerfParsing.StackStepFactoryFunc(fOption);
            // The starting state is no blocks and an in-progress block with root None and empty
            // lists.
            Tuple<FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>, Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>> res =
                SeqModule.Fold<string, Tuple<FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>, Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>>(func,
                    new Tuple<FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>, Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>(FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>.Empty,
                        new Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>(null, FSharpList<Tuple<string, string, double, double>>.Empty, FSharpList<Tuple<string, string, double, double>>.Empty)
                    ),
                    inputLines);
            Tuple<FSharpOption<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>> inwork = res.Item2;
            // With root still None, no block was ever started, so only the blocks already
            // collected are returned and any stray Caller or Callee entries are dropped.
            if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<FSharpOption<Tuple<string, string, double, double>>>(inwork.Item1, null))
            {
                return res.Item1;
            }
            FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>> blocks = res.Item1;
            FSharpOption<Tuple<string, string, double, double>> root = inwork.Item1;
            FSharpList<Tuple<string, string, double, double>> callers = inwork.Item2;
            FSharpList<Tuple<string, string, double, double>> callees = inwork.Item3;
            // The last block is never closed by a following Root line, so it is pushed here;
            // without this step the final block of every report would be lost.
            return FSharpList<Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>>.Cons(new Tuple<Tuple<string, string, double, double>, FSharpList<Tuple<string, string, double, double>>, FSharpList<Tuple<string, string, double, double>>>(root.Value, callers, callees), blocks);
        }

    }
}
