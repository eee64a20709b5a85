/*
 * Turns a text template into a string for one object, with optional style ranges and conditional
 * sections for WPF rendering. Parse first strips inline FONT, IF and ELSE tags and records Style
 * and Condition templates with offsets into the stripped text. It then cuts that text into literal
 * chunks and {path:format} expression chunks, binding each path to reflection members when a
 * target type is known. Evaluate concatenates the chunk results. The overloads that return styles
 * also move each recorded range from template offsets to output offsets, then run each condition
 * and delete the branch it rejects, shifting every later range.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Utilities
{
    /// <summary>
    /// Provides a way to evaluate a string containing template dynamic expressions.
    /// </summary>
    public sealed class FormatEvaluator
    {
        /// <summary>
        /// Only Parse calls this constructor, so the three lists exist before any tag or chunk is
        /// recorded into them.
        /// </summary>
        private FormatEvaluator()
        {
            _chunks = new List<Chunk>();
            _styles = new List<Style>();
            _conditions = new List<Condition>();
        }

        [Conditional("DEBUG")]
        private static void DebugTrace(object value)
        {
        }

        /// <summary>
        /// Gets the conditions.
        /// </summary>
        /// <value>The conditions.</value>
        public IEnumerable<Condition> Conditions
        {
            // Holds both IF conditions and the conditions taken from FONT tags that carry a
            // condition attribute. Offsets count in NormalizedFormatString, not in evaluated
            // output. This hands out the live template list that the styled Evaluate clones from.
            get { return _conditions; }
        }

        /// <summary>
        /// Gets the styles.
        /// </summary>
        /// <value>The styles.</value>
        public IEnumerable<Style> Styles
        {
            // Offsets here count in NormalizedFormatString. An ELSE inside a conditional FONT adds
            // a second style for the false part, so this list can hold more entries than there are
            // FONT tags.
            get { return _styles; }
        }

        /// <summary>
        /// Gets the target type.
        /// </summary>
        /// <value>The type of the target.</value>
        public Type TargetType { get; private set; }

        /// <summary>
        /// The text exactly as handed to Parse, with tags and braces. When that text is null, this
        /// is the only text property that gets set.
        /// </summary>
        public string FormatString { get; private set; }

        /// <summary>
        /// The text left once ParseTags has removed the tags. Chunk, style and condition offsets
        /// all count in this text. It stays null when Parse got a null string.
        /// </summary>
        public string NormalizedFormatString { get; private set; }

        private void CheckTargetType(object value)
        {
            // With no target type, any object passes the check.
            if (TargetType == null)
            {
                return;
            }

            // The target must be the target type itself, derive from it or implement it. Otherwise
            // an ArgumentException is thrown, whatever the caller passed as throwOnError.
            if (!TargetType.IsAssignableFrom(value.GetType()))
            {
                throw new ArgumentException(GalreTo.Modeler.Resources.SR.GetString("formatEvaluator4", value.GetType().FullName, TargetType.FullName), "value");
            }
        }

        /// <summary>
        /// Evaluates the specified target object.
        /// </summary>
        /// <param name="target">The target object.</param>
        /// <returns>A string.</returns>
        public string Evaluate(object target)
        {
            // Runs with throwOnError false, so a failing chunk is swallowed and adds no text.
            return this.Evaluate(target, false);
        }

        /// <summary>
        /// Evaluates the specified target object.
        /// </summary>
        /// <param name="target">The target object.</param>
        /// <param name="throwOnError">Specifies if an error must be thrown in case of malformed template.</param>
        /// <returns>A string.</returns>
        public string Evaluate(object target, bool throwOnError)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            // The type check runs before any chunk, so a target of the wrong type fails even when
            // errors are being swallowed.
            this.CheckTargetType(target);

            StringBuilder sb = new StringBuilder();
            // Conditions and styles play no part in this overload, so the text of both the IF and
            // the ELSE branch stays in the result. A chunk that returns null appends nothing.
            foreach (Chunk chunk in _chunks)
            {
                sb.Append(chunk.Evaluate(target, throwOnError));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Evaluates the specified target object.
        /// </summary>
        /// <param name="target">The target object.</param>
        /// <param name="styles">Out styles.</param>
        /// <returns>A string.</returns>
        public string Evaluate(object target, out IEnumerable<Style> styles)
        {
            return this.Evaluate(target, false, out styles);
        }

        /// <summary>
        /// Evaluates the specified target object.
        /// </summary>
        /// <param name="target">The target object.</param>
        /// <param name="throwOnError">Specifies if an error must be thrown in case of malformed template.</param>
        /// <param name="outStyles">Out styles.</param>
        /// <returns>A string.</returns>
        public string Evaluate(object target, bool throwOnError, out IEnumerable<Style> outStyles)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            this.CheckTargetType(target);

            // These lists receive clones that carry output offsets. The parsed templates in
            // _styles and _conditions are only read here, which keeps the evaluator usable for the
            // next target.
            List<Style> styles = new List<Style>();
            List<Condition> conditions = new List<Condition>();

            StringBuilder sb = new StringBuilder();
            // These walk the chunks through the normalized text. After the update inside the loop,
            // currentChunkStart is where this chunk starts in the template and previousChunkLength
            // is its OriginalText length. Meanwhile previousLength is where its result starts in
            // the output.
            int previousChunkLength = 0;
            int currentChunkStart = 0;

            foreach (Chunk chunk in _chunks)
            {
                // Output offset of this chunk's first character, taken before its text is
                // appended.
                int previousLength = sb.Length;

                string evaluation = chunk.Evaluate(target, throwOnError);
                int evaluationLength;
                // A chunk that failed without throwing returns null and counts as zero characters.
                if (evaluation != null)
                {
                    evaluationLength = evaluation.Length;
                }
                else
                {
                    evaluationLength = 0;
                }

                sb.Append(evaluation);

                // Adding the previous chunk's template length moves the start to this chunk,
                // because chunks cover the template end to end in order.
                currentChunkStart += previousChunkLength;

                previousChunkLength = chunk.OriginalText.Length;

                // Each template style that starts inside this chunk is cloned, and the clone is
                // moved by the gap between output and template offsets. For example, take the
                // chunks "Hi ", "{Name}" and "!" with a style at 3, length 6, around {Name}. The
                // clone is made at the second chunk with start 3 + (3 - 3) = 3.
                foreach (Style style in _styles)
                {
                    if (style.StartIndex >= currentChunkStart && style.StartIndex < currentChunkStart + previousChunkLength)
                    {
                        Style newStyle = style.Clone();
                        styles.Add(newStyle);
                        newStyle.StartIndex += (previousLength - currentChunkStart);
                    }

                    // A style whose end falls before this chunk's end is closed by clearing
                    // ClonedFrom on its clone, which stops the growth step below. A style ending
                    // exactly at this chunk's end stays open for one more pass, so it still takes
                    // this chunk's growth, and it closes at the next chunk before growing again.
                    if (style.StartIndex + style.Length < currentChunkStart + previousChunkLength)
                    {
                        Style s = null;
                        foreach (Style ns in styles)
                        {
                            if (ns.ClonedFrom == style)
                            {
                                s = ns;
                                break;
                            }
                        }
                        if (s != null)
                        {
                            s.ClonedFrom = null;
                        }
                    }
                }

                // Every open clone, including one opened in this pass, grows by how much this
                // chunk changed in length. In the example, Name = "Bob" gives 3 - 6, so the length
                // becomes 3. The output "Hi Bob!" then carries the style on "Bob", and the style
                // is closed at the "!" chunk.
                foreach (Style style in styles)
                {
                    if (style.ClonedFrom != null)
                    {
                        style.Length += (evaluationLength - previousChunkLength);
                    }
                }

                // Conditions follow the same scheme, but a clone reads its expression through
                // ClonedFrom, so that link must stay set. Updating holds the state instead: true
                // while the true branch grows, false while the ELSE branch grows, and null when
                // both are done.
                foreach (Condition condition in _conditions)
                {
                    if (condition.TrueStartIndex >= currentChunkStart && condition.TrueStartIndex < currentChunkStart + previousChunkLength)
                    {
                        Condition newCondition = condition.Clone();
                        conditions.Add(newCondition);
                        newCondition.TrueStartIndex += (previousLength - currentChunkStart);
                        // A FalseStartIndex of 0 means there is no ELSE, so there is nothing to
                        // shift.
                        if (newCondition.FalseStartIndex > 0)
                        {
                            newCondition.FalseStartIndex += (previousLength - currentChunkStart);
                        }
                        newCondition.Updating = true;
                    }

                    // Once the true branch has ended, growth moves on to the ELSE branch if there
                    // is one, and otherwise stops.
                    if (condition.TrueStartIndex + condition.TrueLength < currentChunkStart + previousChunkLength)
                    {
                        Condition cc = null;
                        foreach (Condition nc in conditions)
                        {
                            if (nc.ClonedFrom == condition)
                            {
                                cc = nc;
                                break;
                            }
                        }
                        if (cc != null)
                        {
                            if (condition.FalseStartIndex > 0)
                            {
                                cc.Updating = false;
                            }
                            else
                            {
                                cc.Updating = null;
                            }
                        }
                    }

                    // An ended ELSE branch stops all further growth for that clone.
                    if (condition.FalseStartIndex > 0 && condition.FalseStartIndex + condition.FalseLength < currentChunkStart + previousChunkLength)
                    {
                        Condition cc = null;
                        foreach (Condition nc in conditions)
                        {
                            if (nc.ClonedFrom == condition)
                            {
                                cc = nc;
                                break;
                            }
                        }
                        if (cc != null)
                        {
                            cc.Updating = null;
                        }
                    }
                }

                foreach (Condition condition in conditions)
                {
                    if (condition.Updating != null)
                    {
                        if (condition.Updating.Value)
                        {
                            // The ELSE branch sits right after the true branch, so its start is
                            // recomputed after every change in the true length.
                            condition.TrueLength += (evaluationLength - previousChunkLength);
                            if (condition.FalseStartIndex > 0)
                            {
                                condition.FalseStartIndex = condition.TrueStartIndex + condition.TrueLength;
                            }
                        }

                        // Updating false means only the ELSE branch is still open and takes this
                        // chunk's change in length.
                        if (!condition.Updating.Value)
                        {
                            condition.FalseLength += (evaluationLength - previousChunkLength);
                        }
                    }
                }
            }

            // The same list object is handed out now and trimmed below, so the caller sees the
            // final ranges after all cuts.
            outStyles = styles;

            // Conditions are applied in template order, and each one deletes the branch it rejects
            // and moves later offsets. Example: the IF text "on", then an ELSE, then "off" leave
            // the stripped text "onoff", with the true branch at 0..2 and the ELSE at 2..5. A true
            // test removes 2..5 and gives "on". A false test removes 0..2 and gives "off".
            foreach (Condition condition in conditions)
            {
                // With throwOnError false, a test that throws yields the condition's DefaultValue.
                bool ok = condition.Evaluate(target, throwOnError);
                if (ok)
                {
                    // A true condition with no ELSE keeps its text and cuts nothing.
                    if (condition.FalseStartIndex > 0)
                    {
                        sb.Remove(condition.FalseStartIndex, condition.FalseLength);

                        // cutStart and cutEnd bound the deleted span in output offsets, as they
                        // stood just before the Remove.
                        int cutStart = condition.FalseStartIndex;
                        int cutEnd = condition.FalseStartIndex + condition.FalseLength;

                        // Each other condition is treated as one span running from TrueStartIndex
                        // through both of its branches. A span lying wholly after the cut moves
                        // left by the cut length, together with its ELSE start. The copy of the
                        // list is only iterated; the conditions themselves are changed in place.
                        foreach (Condition c in new List<Condition>(conditions))
                        {
                            if (c != condition)
                            {
                                int start = c.TrueStartIndex;
                                int end = c.TrueStartIndex + c.TrueLength + c.FalseLength;

                                if (end > cutStart && start >= cutEnd)
                                {
                                    c.TrueStartIndex -= condition.FalseLength;
                                    if (c.FalseStartIndex > 0)
                                    {
                                        c.FalseStartIndex -= condition.FalseLength;
                                    }
                                }
                                else if (start >= cutStart && end <= cutEnd)
                                {
                                    // A condition inside the removed text is gone with it and
                                    // must cut nothing more.
                                    c.TrueStartIndex = cutStart;
                                    c.TrueLength = 0;
                                    c.FalseStartIndex = 0;
                                    c.FalseLength = 0;
                                }
                            }
                        }

                        // Iterating over a copy lets styles.Remove run inside the loop. Styles
                        // that end at or before cutStart are left untouched. Example with a cut at
                        // 5..10: 3..8 becomes 3..5, 3..12 becomes 3..7, 7..12 becomes 5..7, 12..14
                        // becomes 7..9, and 6..9 is dropped.
                        foreach (Style style in new List<Style>(styles))
                        {
                            int start = style.StartIndex;
                            int end = style.StartIndex + style.Length;

                            if (end > cutStart)
                            {
                                if (start >= cutEnd)
                                {
                                    style.StartIndex -= condition.FalseLength;
                                }
                                else if (start < cutStart)
                                {
                                    // The style starts before the cut. It is trimmed back to
                                    // cutStart when it ends inside the cut, and otherwise loses
                                    // just the cut length from its middle.
                                    if (end <= cutEnd)
                                    {
                                        style.Length -= end - cutStart;
                                    }
                                    else
                                    {
                                        style.Length -= condition.FalseLength;
                                    }
                                }
                                else if (end <= cutEnd)
                                {
                                    styles.Remove(style);
                                }
                                else
                                {
                                    // The style starts inside the cut but ends after it, so its
                                    // remaining tail moves to where the cut began.
                                    style.StartIndex = condition.FalseStartIndex;
                                    style.Length = end - cutEnd;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A false condition deletes its true branch and leaves any ELSE text in place.
                    // The same adjustments as above then follow, with the true length as the cut.
                    sb.Remove(condition.TrueStartIndex, condition.TrueLength);

                    int cutStart = condition.TrueStartIndex;
                    int cutEnd = condition.TrueStartIndex + condition.TrueLength;

                    // Same rules as for an ELSE cut: spans after the cut move left, and spans
                    // inside it collapse so they cut nothing later.
                    foreach (Condition c in new List<Condition>(conditions))
                    {
                        if (c != condition)
                        {
                            int start = c.TrueStartIndex;
                            int end = c.TrueStartIndex + c.TrueLength + c.FalseLength;

                            if (end > cutStart && start >= cutEnd)
                            {
                                c.TrueStartIndex -= condition.TrueLength;
                                if (c.FalseStartIndex > 0)
                                {
                                    c.FalseStartIndex -= condition.TrueLength;
                                }
                            }
                            else if (start >= cutStart && end <= cutEnd)
                            {
                                // A condition inside the removed text is gone with it and
                                // must cut nothing more.
                                c.TrueStartIndex = cutStart;
                                c.TrueLength = 0;
                                c.FalseStartIndex = 0;
                                c.FalseLength = 0;
                            }
                        }
                    }

                    // Same four style cases as for an ELSE cut, with the true branch as the
                    // deleted span.
                    foreach (Style style in new List<Style>(styles))
                    {
                        int start = style.StartIndex;
                        int end = style.StartIndex + style.Length;

                        if (end > cutStart)
                        {
                            if (start >= cutEnd)
                            {
                                style.StartIndex -= condition.TrueLength;
                            }
                            else if (start < cutStart)
                            {
                                if (end <= cutEnd)
                                {
                                    style.Length -= end - cutStart;
                                }
                                else
                                {
                                    style.Length -= condition.TrueLength;
                                }
                            }
                            else if (end <= cutEnd)
                            {
                                styles.Remove(style);
                            }
                            else
                            {
                                style.StartIndex = condition.TrueStartIndex;
                                style.Length = end - cutEnd;
                            }
                        }
                    }
                }
            }

            // All conditions have been applied at this point, so this text matches the offsets in
            // outStyles.
            return sb.ToString();
        }

        public static string Evaluate(string formatString, object target)
        {
            // Non-throwing form of the overload below.
            return Evaluate(formatString, target, false);
        }

        public static string Evaluate(string formatString, object target, bool throwOnError)
        {
            // The template is parsed again on every call with no target type. Every chunk and
            // condition is therefore read from its text at evaluation time, and any target type is
            // accepted. Keeping the FormatEvaluator from Parse avoids reparsing when one template
            // serves many objects.
            FormatEvaluator evaluator = Parse(formatString, throwOnError);
            return evaluator.Evaluate(target, throwOnError);
        }

        public static string Evaluate(string formatString, object target, out IEnumerable<Style> styles)
        {
            // Both parsing and evaluation run with throwOnError false, and the styles come back in
            // output offsets.
            FormatEvaluator evaluator = Parse(formatString, false);
            return evaluator.Evaluate(target, false, out styles);
        }

        public static string Evaluate(string formatString, object target, bool throwOnError, out IEnumerable<Style> styles)
        {
            FormatEvaluator evaluator = Parse(formatString, throwOnError);
            return evaluator.Evaluate(target, throwOnError, out styles);
        }

        public static FormatEvaluator Parse(string formatString, bool throwOnError)
        {
            // Without a target type, no member is bound at parse time, and CheckTargetType later
            // accepts any object.
            return Parse(formatString, null, throwOnError);
        }

        private static IDictionary<string, string> UnescapeAtts(IEnumerable<KeyValuePair<string, string>> atts)
        {
            // Null input gives null, which GetAttribute treats as having no attributes at all.
            if (atts == null)
            {
                return null;
            }

            // Keys become case-insensitive, and a key repeated in one tag keeps its last value.
            Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, string> kv in atts)
            {
                dic[kv.Key] = Unescape(kv.Value);
            }

            return dic;
        }

        private static String Unescape(String text)
        {
            if (text == null)
            {
                return null;
            }

            // A raw '<' or '>' would end the tag in ParseTags, so attribute values write them as
            // entities. For example, "Count &gt; 3" becomes "Count > 3" for a condition. The
            // entity &quot; turns into an apostrophe, not a double quote.
            return text.Replace("&gt;", ">").Replace("&lt;", "<").Replace("&quot;", "'");
        }

        /// <summary>
        /// A single-pass state machine that copies plain text into chunkBuilder and records each
        /// tag with Start and End offsets counted in that stripped text. In Text, a '&lt;' switches
        /// to Tag, or to ClosingTag when a '/' follows, and a '&gt;' in either tag state returns to
        /// Text. There is no escape for a literal '&lt;' in text, while a lone '&gt;' in text is
        /// kept as an ordinary character.
        /// </summary>
        private static string ParseTags(string formatString, out List<Tag> tags)
        {
            const char openChar = '<', closeChar = '>';
            StringBuilder chunkBuilder = new StringBuilder();
            ParseState state = ParseState.Text;
            StringBuilder tagBuilder = new StringBuilder();

            tags = new List<Tag>();

            int startPos = 0;

            for (int pos = 0; pos < formatString.Length; pos++)
            {
                char ccur = formatString[pos];
                char cnext = (pos + 1) < formatString.Length - 1 ? formatString[pos + 1] : '\0';

                switch (state)
                {
                    case ParseState.Text:
                        {
                            if (ccur == openChar)
                            {
                                // Cleared here so both opening and closing tags collect their text
                                // from empty.
                                tagBuilder.Length = 0;

                                if (cnext == '/')
                                {
                                   // skip also next char
                                    state = ParseState.ClosingTag;
                                    // The '/' is consumed so that it does not become part of the
                                    // closing tag's name.
                                    pos++;
                                }
                                else
                                {
                                    state = ParseState.Tag;
                                    // A tag's Start is the stripped-text length when it opens,
                                    // which is the offset of the first character it encloses.
                                    startPos = chunkBuilder.Length;
                                }
                            }
                            else
                            {
                                chunkBuilder.Append(ccur);
                            }
                            break;
                        }
                    case ParseState.ClosingTag:
                        {
                            if (ccur == closeChar)
                            {
                                string name = tagBuilder.ToString();
                                // The most recent still-open tag of the same name, compared
                                // ignoring case, is closed, so nested tags of one name pair from
                                // the inside out. An End of 0 marks a tag as still open. A closing
                                // tag with no open match changes nothing and vanishes from the
                                // text.
                                for (int i = tags.Count - 1; i >= 0; --i)
                                {
                                    if (tags[i].End == 0 && String.Compare(tags[i].Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        tags[i].End = chunkBuilder.Length;
                                        break;
                                    }
                                }

                                state = ParseState.Text;
                            }
                            else
                            {
                                tagBuilder.Append(ccur);
                            }

                            break;
                        }
                    case ParseState.Tag:
                        {
                            if (ccur == closeChar)
                            {
                                string text = tagBuilder.ToString();
                                // Blank tags such as "<>" produce nothing. A trailing '/' is
                                // dropped, so "<ELSE/>" and "<ELSE>" give the same tag. Such a tag
                                // keeps End 0 unless a matching closing tag follows it.
                                if (text.Trim().Length > 0)
                                {
                                    if (text.EndsWith("/"))
                                    {
                                        // remove optional XML style standalone tag char
                                        text = text.Substring(0, text.Length - 1);
                                    }
                                    Tag tag = new Tag(text);
                                    tag.Start = startPos;
                                    tags.Add(tag);
                                }

                                state = ParseState.Text;
                            }
                            else
                            {
                                tagBuilder.Append(ccur);
                            }
                            break;
                        }
                }
            }

            // Characters after an unterminated '<' are collected into tagBuilder and never reach
            // the returned text.
            return chunkBuilder.ToString();
        }

        /// <summary>
        /// Turns the tags into Style and Condition templates in the order in which the tags opened,
        /// which is also the order of the lists. Tags other than FONT, IF and ELSE are removed from
        /// the text and otherwise ignored. Tag names were upper-cased by Tag, so the comparisons
        /// below match any case in the template.
        /// </summary>
        private string ParseFromTags(Type targetType, string formatString)
        {
            List<Tag> tags;

            string text = ParseTags(formatString, out tags);
            foreach (Tag tag in tags)
            {
                if (tag.Name == "FONT")
                {
                    // The style covers the enclosed text, and its length comes from the closing
                    // tag's End.
                    Style s = new Style(targetType, tag.Attributes);
                    s.StartIndex = tag.Start;
                    s.Length = (tag.End - tag.Start);
                    _styles.Add(s);

                    // A FONT with a condition attribute also adds a Condition over the same range,
                    // linked back through FromStyle. This lets a later ELSE split the style as
                    // well.
                    Condition condition = s.GetCondition();
                    if (condition != null)
                    {
                        _conditions.Add(condition);
                    }
                }
                else if (tag.Name == "IF")
                {
                    // Until an ELSE splits it, the true branch is the whole enclosed text.
                    Condition condition = new Condition(targetType, tag.Attributes);
                    condition.TrueStartIndex = tag.Start;
                    condition.TrueLength = (tag.End - tag.Start);
                    _conditions.Add(condition);
                }
                else if (tag.Name == "ELSE")
                {
                    // The ELSE splits every condition that has no ELSE yet and whose true range
                    // strictly contains the ELSE position. Example: a true range 0..5 with an ELSE
                    // at 2 becomes a true branch 0..2 and a false branch 2..5. An ELSE at the very
                    // start of the range splits nothing.
                    foreach (Condition condition in _conditions)
                    {
                        if (condition.FalseStartIndex == 0 && tag.Start > condition.TrueStartIndex && tag.Start < condition.TrueStartIndex + condition.TrueLength)
                        {
                            condition.FalseStartIndex = tag.Start;
                            int end = (condition.FalseStartIndex - condition.TrueStartIndex);
                            condition.FalseLength = condition.TrueLength - end;
                            condition.TrueLength = end;
                            // For a conditional FONT, the style is cut down to the true part, and
                            // a second style covers the false part. The second style is built from
                            // the FONT attributes and then passed through AddAttributes with the
                            // ELSE attributes, which assigns every property again.
                            if (condition.FromStyle != null)
                            {
                                condition.FromStyle.Length = condition.TrueLength;
                                Style s = new Style(targetType, condition.FromStyle.OriginalAttributes);
                                s.AddAttributes(tag.Attributes);
                                s.StartIndex = condition.FalseStartIndex;
                                s.Length = condition.FalseLength;
                                _styles.Add(s);
                            }
                        }
                    }
                }
            }

            return text;
        }

        /// <summary>
        /// Parses a dynamic text expression and returns an evaluator object.
        /// </summary>
        /// <param name="formatString">The format string.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="throwOnError">Specifies if an error must be thrown in case of malformed template.</param>
        /// <returns>A <see cref="FormatEvaluator"/> object.</returns>
        /// <exception cref="GalreToModelerException">If not type is found.</exception>
        public static FormatEvaluator Parse(string formatString, Type targetType, bool throwOnError)
        {
            FormatEvaluator eval = new FormatEvaluator();
            eval.FormatString = formatString;
            eval.TargetType = targetType;
            // A null template yields an evaluator with no chunks, so Evaluate returns an empty
            // string.
            if (formatString == null)
            {
                return eval;
            }

            // Tags go first. The brace scan below and every stored offset work on the stripped
            // text.
            formatString = eval.ParseFromTags(targetType, formatString);
            eval.NormalizedFormatString = formatString;
            StringBuilder builder = new StringBuilder();
            bool inArg = false;
            // Splits the text at braces. Text outside braces becomes literal chunks, and text
            // between a '{' and the next '}' becomes an expression chunk. There is no brace
            // escape: a '{' inside an expression is kept as a character, and a '}' outside one is
            // plain text. Example: "Hello {#FirstName}!" gives "Hello ", "{#FirstName}" and "!".
            for (int i = 0; i < formatString.Length; i++)
            {
                char c = formatString[i];

                if (inArg)
                {
                    if (c == '}')
                    {
                        HandleChunk(eval, true, builder.ToString(), targetType, throwOnError);
                        inArg = false;
                        builder.Length = 0;
                        continue;
                    }
                    builder.Append(c);
                    continue;
                }

                if (c == '{')
                {
                    HandleChunk(eval, false, builder.ToString(), targetType, throwOnError);
                    inArg = true;
                    builder.Length = 0;
                    continue;
                }
                builder.Append(c);
            }
            // Flushes the tail. An unclosed '{' at the end still makes the rest an expression.
            HandleChunk(eval, inArg, builder.ToString(), targetType, throwOnError);
            return eval;
        }

        /// <summary>
        /// One bound step of a member path. Member holds the resolved property, field or method.
        /// When several fit, MultipleMembersName holds the name instead, and the call is resolved
        /// by InvokeMember at runtime. Parameters holds the converted literal arguments, or Chunk
        /// objects for arguments that are themselves paths.
        /// </summary>
        [DebuggerDisplay("Member:{Member} Multiple:{MultipleMembersName} Parameters:{Parameters.Length}")]
        internal class ChunkMember
        {
            public MemberInfo Member;

            public object[] Parameters;

            public string MultipleMembersName;
        }

        /// <summary>
        /// Binds a dotted path such as Customer.Name member by member, each step resolved on the
        /// type produced by the previous one. It returns null for an empty path, when a step cannot
        /// be bound (throwing GalreToModelerException instead if throwOnError), or when the path
        /// reaches a DynamicPropertiesObject type. Callers then fall back to evaluating the text at
        /// runtime.
        /// </summary>
        private static List<ChunkMember> ParseMembers(Type targetType, string expression, bool throwOnError)
        {
            if (String.IsNullOrEmpty(expression))
            {
                return null;
            }

            List<ChunkMember> members = new List<ChunkMember>();

            Type currentType = targetType;

            string[] names = NameValueCollectionCollection.Split(expression, new char[] { '.' }, new char[] { '\'', '"' }, false, Int32.MaxValue, true);
            for (int i = 0; i < names.Length; i++)
            {
                // Reaching a DynamicPropertiesObject type abandons binding for the whole path, so
                // the chunk keeps its text expression.
                if (typeof(DynamicPropertiesObject).IsAssignableFrom(currentType))
                {
                    return null;
                }

                string name = names[i];
                if (name == null)
                {
                    continue;
                }

                List<String> args = null;
                // Arguments in parentheses or brackets belong to the member named before them, so
                // Foo(1) and Foo[1] both look for a Foo that takes one argument. The opening
                // character must not be the first one. The argument text runs to the first ')' or
                // ']' after it and is split on commas.
                int start = name.IndexOfAny(new char[] { '(', '[' });
                if (start > 0)
                {
                    int end = name.IndexOfAny(new char[] { ')', ']' }, start + 1);
                    if (end > 0)
                    {
                        // method invoke
                        string parametersString = name.Substring(start + 1, end - start - 1);

                        String[] parameters = NameValueCollectionCollection.Split(parametersString, new char[] { ',' }, new char[] { '\'', '"' }, true, Int32.MinValue, true);

                        args = parameters.ToList();
                        name = name.Substring(0, start);
                    }
                }

                // GetMember with only a name returns the public members, static and instance,
                // matched case-sensitively.
                MemberInfo[] ms = currentType.GetMember(name);

                if (ms.Length == 0)
                {
                    if (throwOnError)
                    {
                        throw new GalreToModelerException(GalreTo.Modeler.Resources.SR.GetString("formatEvaluator1", name, expression, currentType.FullName));
                    }

                    return null;
                }

                MemberInfo foundMember = null;
                bool multiple = false;

                ParameterInfo[] pars = null;

                // Candidates are filtered by argument count. An indexer or a method with
                // parameters needs exactly that many arguments, while a plain property or a
                // parameterless method needs none. A second fitting property or method marks the
                // name as ambiguous and ends the search. currentType follows the first fit, so the
                // next step of the path binds on that type.
                foreach (MemberInfo member in ms)
                {
                    // Constructors, events and nested types can share the name but are never
                    // bound.
                    if (member is ConstructorInfo || member is EventInfo || member is Type)
                    {
                        continue;
                    }

                    PropertyInfo property = member as PropertyInfo;
                    if (property != null)
                    {
                        // indexer
                        pars = property.GetIndexParameters();
                        if (pars.Length > 0)
                        {
                            // parameters count must match
                            if (args == null || args.Count != pars.Length)
                            {
                                continue;
                            }

                            if (foundMember != null)
                            {
                                multiple = true;
                                break;
                            }

                            foundMember = property;
                            currentType = property.PropertyType;
                        }
                        else
                        {
                            // get property syntax. no parenthesis or args count must be zero
                            if (args != null && args.Count != 0)
                            {
                                continue;
                            }

                            if (foundMember != null)
                            {
                                multiple = true;
                                break;
                            }

                            foundMember = property;
                            currentType = property.PropertyType;
                        }
                    }

                    FieldInfo field = member as FieldInfo;
                    if (field != null)
                    {
                        // A field is chosen as soon as it is seen and ends the search.
                        foundMember = field;
                        currentType = field.FieldType;
                        break;
                    }

                    // method meaning Invoke
                    MethodInfo method = member as MethodInfo;
                    if (method != null)
                    {
                        pars = method.GetParameters();
                        if (pars.Length > 0)
                        {
                            // parameters count must match
                            if (args == null || args.Count != pars.Length)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // parameters count must be zero
                            if (args != null && args.Count != 0)
                            {
                                continue;
                            }
                        }

                        if (foundMember != null)
                        {
                            multiple = true;
                            break;
                        }

                        foundMember = method;
                        currentType = method.ReturnType;
                    }
                }

                // Members exist under this name, but none took the given arguments, as with
                // Count(1) on a property without an index.
                if (foundMember == null)
                {
                    if (throwOnError)
                    {
                        throw new GalreToModelerException(GalreTo.Modeler.Resources.SR.GetString("formatEvaluator2", name, expression, currentType.FullName));
                    }

                    return null;
                }

                ChunkMember cm = new ChunkMember();
                if (multiple)
                {
                    // not able to reference right method. Will use InvokeMember at runtime.
                    cm.MultipleMembersName = name;
                }
                else
                {
                    cm.Member = foundMember;
                }

                // Arguments are converted now. Literals take the parameter's type through
                // Condition.Evaluate with literalOnly. Any other text becomes a Chunk bound
                // against the root target type, and binding errors there throw whatever
                // throwOnError is. Example: "5" for an int parameter becomes 5, while Name becomes
                // a Chunk that is read from the same target when the call runs.
                if (pars != null && pars.Length > 0)
                {
                    cm.Parameters = new object[pars.Length];
                    for (int j = 0; j < cm.Parameters.Length; j++)
                    {
                        string arg;

                        // A missing argument becomes null, since Condition.Evaluate returns null
                        // for null text.
                        if (j >= args.Count)
                        {
                            arg = null;
                        }
                        else
                        {
                            arg = args[j];
                        }

                        cm.Parameters[j] = Condition.Evaluate(null, arg, targetType, null, pars[j].ParameterType, true);
                    }
                }

                members.Add(cm);
            }

            return members;
        }

        /// <summary>
        /// One piece of the template: either Static text returned as is, or an expression evaluated
        /// against the target. Members is the bound path. When it is null, Expression is evaluated
        /// at runtime through ConvertUtilities. OriginalText is the piece as written, braces
        /// included, and its length is what the styled Evaluate uses to map template offsets to
        /// output offsets.
        /// </summary>
        [DebuggerDisplay("Static:{Static} Expression:{Expression} Format:{Format}")]
        internal class Chunk
        {
            public const string DecamelizePrefix = "#";

            public string Static;
            public string Expression;
            public List<ChunkMember> Members;
            /// <summary>
            /// Format is a composite format string such as "{0:N2}", applied by GetReturnValue.
            /// Decamelize comes from a leading '#'.
            /// </summary>
            public string Format;
            public bool Decamelize;
            public string OriginalText;

            public DistinctDictionary<Style> Styles = new DistinctDictionary<Style>();

            /// <summary>
            /// With throwOnError false, any exception, whether from reflection or from the target's
            /// own code, is swallowed and the chunk yields null.
            /// </summary>
            public string Evaluate(object target, bool throwOnError)
            {
                if (throwOnError)
                {
                    return Evaluate(target);
                }

                try
                {
                    return Evaluate(target);
                }
                catch
                {
                    // discard exception if not requested
                    return null;
                }
            }

            /// <summary>
            /// Strings are returned without applying the format, while other values go through
            /// String.Format with the current culture. A null value gives an empty string. Example:
            /// 1234.5 with "{0:N2}" under an English culture gives "1,234.50". Decamelizing runs
            /// last, on the formatted text.
            /// </summary>
            private static string GetReturnValue(object value, bool decamelize, string format)
            {
                if (format == null)
                {
                    format = "{0}";
                }

                string returnValue = value as string;
                if (returnValue == null)
                {
                    returnValue = String.Format(format, value);
                }

                if (decamelize)
                {
                    return ConvertUtilities.Decamelize(returnValue);
                }

                return returnValue;
            }

            /// <summary>
            /// Walks a bound path from target and returns the raw value, for conditions that
            /// compare typed values; the string overload below repeats the walk and formats the
            /// result. A null in the middle of the path ends the walk with null. Chunk arguments
            /// are evaluated against the root target, not the object reached so far, and are passed
            /// as strings.
            /// </summary>
            internal static object Evaluate(List<ChunkMember> members, string expression, object target)
            {
                if (members != null)
                {
                    object returnValue = target;

                    for (int i = 0; i < members.Count; i++)
                    {
                        // return member value
                        PropertyInfo property = members[i].Member as PropertyInfo;
                        if (property != null)
                        {
                            returnValue = property.GetValue(returnValue, null);
                            if (i == members.Count - 1)
                            {
                                return returnValue;
                            }

                            if (returnValue == null)
                            {
                                return null;
                            }
                            continue;
                        }

                        // return member value
                        FieldInfo field = members[i].Member as FieldInfo;
                        if (field != null)
                        {
                            returnValue = field.GetValue(returnValue);
                            if (i == members.Count - 1)
                            {
                                return returnValue;
                            }

                            if (returnValue == null)
                            {
                                return null;
                            }
                            continue;
                        }

                        object[] args;
                        // With no arguments, a null array is passed, which both Invoke and
                        // InvokeMember accept for members without parameters.
                        if (members[i].Parameters == null || members[i].Parameters.Length == 0)
                        {
                            args = null;
                        }
                        else
                        {
                            args = new object[members[i].Parameters.Length];
                            for (int j = 0; j < args.Length; j++)
                            {
                                Chunk chunk = members[i].Parameters[j] as Chunk;
                                if (chunk != null)
                                {
                                    args[j] = Evaluate(chunk.Members, chunk.Expression, target,
                                        chunk.Decamelize, chunk.Format);
                                }
                                else
                                {
                                    args[j] = members[i].Parameters[j];
                                }
                            }
                        }

                        // return value of method call or indexer (need to invoke by name)
                        if (members[i].MultipleMembersName != null)
                        {
                            // An ambiguous name is resolved at call time against the runtime type
                            // of the current object, among its public instance methods, using the
                            // argument values.
                            returnValue = returnValue.GetType().InvokeMember(
                                members[i].MultipleMembersName,
                                BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                                null,
                                returnValue, args);
                        }
                        else
                        {
                            MethodInfo method = members[i].Member as MethodInfo;
                            if (method != null)
                            {
                                // A method result is returned when the method is the last step,
                                // and otherwise becomes the object for the next step.
                                returnValue = method.Invoke(returnValue, args);
                                if (i == members.Count - 1)
                                {
                                    return returnValue;
                                }
                            }
                        }

                        if (returnValue == null)
                        {
                            return null;
                        }
                    }
                }

                // Reached when there is no bound path. Every '#' in the text is removed before
                // ConvertUtilities.Evaluate reads it against the target.
                if (expression != null)
                {
                    return GalreTo.Runtime.Utilities.ConvertUtilities.Evaluate(target, expression.Replace(DecamelizePrefix, ""), null);
                }

                return null;
            }

            /// <summary>
            /// The same walk as above, except that the last value passes through GetReturnValue,
            /// and the text fallback also receives the format.
            /// </summary>
            internal static string Evaluate(List<ChunkMember> members, string expression, object target, bool decamelize, string format)
            {
                if (members != null)
                {
                    object returnValue = target;

                    for (int i = 0; i < members.Count; i++)
                    {
                        PropertyInfo property = members[i].Member as PropertyInfo;
                        if (property != null)
                        {
                            returnValue = property.GetValue(returnValue, null);
                            if (i == members.Count - 1)
                            {
                                return GetReturnValue(returnValue, decamelize, format);
                            }

                            if (returnValue == null)
                            {
                                return null;
                            }
                            continue;
                        }

                        FieldInfo field = members[i].Member as FieldInfo;
                        if (field != null)
                        {
                            returnValue = field.GetValue(returnValue);
                            if (i == members.Count - 1)
                            {
                                return GetReturnValue(returnValue, decamelize, format);
                            }

                            if (returnValue == null)
                            {
                                return null;
                            }
                            continue;
                        }

                        object[] args;
                        if (members[i].Parameters == null || members[i].Parameters.Length == 0)
                        {
                            args = null;
                        }
                        else
                        {
                            args = new object[members[i].Parameters.Length];
                            for (int j = 0; j < args.Length; j++)
                            {
                                Chunk chunk = members[i].Parameters[j] as Chunk;
                                if (chunk != null)
                                {
                                    args[j] = Evaluate(chunk.Members, chunk.Expression, target,
                                        chunk.Decamelize, chunk.Format);
                                }
                                else
                                {
                                    args[j] = members[i].Parameters[j];
                                }
                            }
                        }

                        if (members[i].MultipleMembersName != null)
                        {
                            returnValue = returnValue.GetType().InvokeMember(
                                members[i].MultipleMembersName,
                                BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                                null,
                                returnValue, args);
                        }
                        else
                        {
                            MethodInfo method = members[i].Member as MethodInfo;
                            if (method != null)
                            {
                                returnValue = method.Invoke(returnValue, args);
                                if (i == members.Count - 1)
                                {
                                    return GetReturnValue(returnValue, decamelize, format);
                                }
                            }
                        }

                        if (returnValue == null)
                        {
                            return null;
                        }
                    }
                }

                if (expression != null)
                {
                    return GalreTo.Runtime.Utilities.ConvertUtilities.Evaluate(target, expression.Replace(DecamelizePrefix, ""), null, format);
                }

                return null;
            }

            private string Evaluate(object target)
            {
                // Static text wins, so only expression chunks ever touch the target.
                if (Static != null)
                {
                    return Static;
                }

                return Evaluate(Members, Expression, target, Decamelize, Format);
            }
        }

        /// <summary>
        /// Converts the string settings of a Style into WPF values for drawing text. All conversion
        /// happens in the Style setter, which FromStyle runs once, so later changes to the Style
        /// object are not picked up.
        /// </summary>
        public sealed class WpfStyle
        {
            /// <summary>
            /// The converters are static and shared by every instance.
            /// </summary>
            private static FontStretchConverter _stretchConverter = new FontStretchConverter();
            private static FontStyleConverter _styleConverter = new FontStyleConverter();
            private static FontWeightConverter _weightConverter = new FontWeightConverter();
            private static BrushConverter _brushConverter = new BrushConverter();

            private Style _style;

            private WpfStyle()
            {
            }

            /// <summary>
            /// Gets the style object.
            /// </summary>
            /// <value>The style.</value>
            public Style Style
            {
                get
                {
                    return _style;
                }
                private set
                {
                    _style = value;

                    // An empty setting leaves the WPF property at its type's default value. A
                    // setting the converter rejects falls back to Normal.
                    if (!String.IsNullOrEmpty(_style.FontStretch))
                    {
                        try
                        {
                            this.FontStretch = (FontStretch)_stretchConverter.ConvertFrom(null, CultureInfo.CurrentUICulture, _style.FontStretch);
                        }
                        catch
                        {
                            this.FontStretch = FontStretches.Normal;
                        }
                    }

                    if (!String.IsNullOrEmpty(_style.FontStyle))
                    {
                        try
                        {
                            this.FontStyle = (FontStyle)_styleConverter.ConvertFrom(null, CultureInfo.CurrentUICulture, _style.FontStyle);
                        }
                        catch
                        {
                            this.FontStyle = FontStyles.Normal;
                        }
                    }

                    if (!String.IsNullOrEmpty(_style.FontWeight))
                    {
                        try
                        {
                            this.FontWeight = (FontWeight)_weightConverter.ConvertFrom(null, CultureInfo.CurrentUICulture, _style.FontWeight);
                        }
                        catch
                        {
                            this.FontWeight = FontWeights.Normal;
                        }
                    }

                    // An empty or unreadable color leaves ForegroundBrush null.
                    if (!String.IsNullOrEmpty(_style.ForegroundBrush))
                    {
                        try
                        {
                            this.ForegroundBrush = (Brush)_brushConverter.ConvertFrom(null, CultureInfo.CurrentUICulture, _style.ForegroundBrush);
                        }
                        catch
                        {
                        }
                    }

                    // The decoration names are joined with commas into one string for
                    // TextDecorationCollectionConverter.
                    this.TextDecorations = System.Windows.TextDecorationCollectionConverter.ConvertFromString(ConvertUtilities.Concatenate(_style.TextDecorations, ","));

                    // WordEllipsis, Left and LeftToRight are the defaults handed to ToEnum for
                    // these three settings.
                    this.TextTrimming = ConvertUtilities.ToEnum<TextTrimming>(_style.TextTrimming, TextTrimming.WordEllipsis);
                    this.TextAlignment = ConvertUtilities.ToEnum<TextAlignment>(_style.TextAlignment, TextAlignment.Left);
                    this.FlowDirection = ConvertUtilities.ToEnum<FlowDirection>(_style.FlowDirection, FlowDirection.LeftToRight);
                }
            }

            /// <summary>
            /// Gets the font stretch.
            /// </summary>
            /// <value>The font stretch.</value>
            public FontStretch FontStretch { get; private set; }

            /// <summary>
            /// Gets the font style.
            /// </summary>
            /// <value>The font style.</value>
            public FontStyle FontStyle { get; private set; }

            /// <summary>
            /// Gets the font weight.
            /// </summary>
            /// <value>The font weight.</value>
            public FontWeight FontWeight { get; private set; }

            /// <summary>
            /// Gets the foreground brush.
            /// </summary>
            /// <value>The color.</value>
            public Brush ForegroundBrush { get; private set; }

            /// <summary>
            /// Gets the text decorations.
            /// </summary>
            /// <value>The text decorations.</value>
            public TextDecorationCollection TextDecorations { get; private set; }

            /// <summary>
            /// Gets or sets the text trimming.
            /// </summary>
            /// <value>The text trimming.</value>
            public TextTrimming TextTrimming { get; set; }

            /// <summary>
            /// Gets or sets the text alignment.
            /// </summary>
            /// <value>The text alignment.</value>
            public TextAlignment TextAlignment { get; set; }

            /// <summary>
            /// Gets or sets the flow direction.
            /// </summary>
            /// <value>The flow direction.</value>
            public FlowDirection FlowDirection { get; set; }

            /// <summary>
            /// Returns a Style object for the specified style.
            /// </summary>
            /// <param name="style">The style.</param>
            /// <returns>A Style object.</returns>
            public static WpfStyle FromStyle(Style style)
            {
                // A null style is refused at once. The object initializer then runs the Style
                // setter, which does all the conversion.
                if (style == null)
                {
                    throw new ArgumentNullException("style");
                }

                return new WpfStyle()
                {
                    Style = style
                };
            }
        }

        /// <summary>
        /// Most comparisons come as a case-sensitive value and an Insensitive one. GetOperator
        /// picks the value from the token found in the expression, and Undefined means the left
        /// side alone is tested for truth.
        /// </summary>
        public enum ConditionOperator
        {
            Undefined = 0,
            Equal = 1,
            EqualInsensitive = 2,
            NotEqual = 3,
            NotEqualInsensitive = 4,
            GreaterThan = 5,
            GreaterThanEqual = 6,
            LesserThan = 7,
            LesserThanEqual = 8,
            StartsWith = 9,
            StartsWithInsensitive = 10,
            EndsWith = 11,
            EndsWithInsensitive = 12,
            Contains = 13,
            ContainsInsensitive = 14,
        }

        /// <summary>
        /// A test that decides whether a range of output stays. The true branch spans
        /// TrueStartIndex and TrueLength, and an optional ELSE branch spans FalseStartIndex and
        /// FalseLength directly after it. Templates parse their expression once. Clones made by
        /// Clone carry their own offsets but read the expression, operator, bound members and
        /// defaults through ClonedFrom.
        /// </summary>
        [DebuggerDisplay("TrueStart:{TrueStartIndex} TrueLength:{TrueLength} FalseStart:{FalseStartIndex} FalseLength:{FalseLength} Left:{Left} Operator:{Operator} Right:{Right}")]
        public sealed class Condition
        {
            private string _expression;

            private string _left;
            private string _right;

            private bool _reverseResult;

            private ConditionOperator _operator;

            /// <summary>
            /// The bound path for each side. It is null when there is no target type or binding
            /// failed, and the side is then evaluated from its text.
            /// </summary>
            private List<ChunkMember> _leftMembers;

            private List<ChunkMember> _rightMembers;

            /// <summary>
            /// Returned instead of a result when the test throws and errors are being swallowed.
            /// </summary>
            private bool _defaultValue;

            public Condition(Type targetType)
                : this(targetType, null)
            {
            }

            public Condition(Type targetType, IDictionary<string, string> attributes)
            {
                // TargetType is set before Expression, because the Expression setter binds members
                // against it.
                TargetType = targetType;

                Expression = Style.GetAttribute(attributes, "condition", null as string);
                _defaultValue = Style.GetAttribute(attributes, "defaultValue", false);
            }

            public override string ToString()
            {
                return "TrueStart:" + TrueStartIndex + " TrueLength:" + TrueLength + " FalseStart:" + FalseStartIndex +" FalseLength:" + FalseLength +" Left:" + Left + " Operator:" + Operator + " Right:" + Right;
            }

            /// <summary>
            /// Finds the operator by trying tokens in a fixed order, and returns its position, with
            /// tokenLength giving how much to skip. Longer symbol tokens are tried before their
            /// one-character prefixes, such as "&gt;=" before "&gt;". Any '=', '&gt;' or '&lt;' in
            /// the expression is found before the bracketed word operators, so the expression
            /// splits there even when a word operator is present.
            /// </summary>
            private int GetOperator(out ConditionOperator op, out int tokenLength)
            {
                tokenLength = 1;

                int pos = _expression.IndexOf("[=CS]");
                if (pos >= 0)
                {
                    op = ConditionOperator.Equal;
                    tokenLength = 5;
                    return pos;
                }

                pos = _expression.IndexOf("[!=CS]");
                if (pos >= 0)
                {
                    op = ConditionOperator.NotEqual;
                    tokenLength = 6;
                    return pos;
                }

                pos = _expression.IndexOf("==");
                if (pos >= 0)
                {
                    tokenLength = 2;
                    op = ConditionOperator.EqualInsensitive;
                    return pos;
                }

                pos = _expression.IndexOf(">=");
                if (pos >= 0)
                {
                    tokenLength = 2;
                    op = ConditionOperator.GreaterThanEqual;
                    return pos;
                }

                pos = _expression.IndexOf("!=");
                if (pos >= 0)
                {
                    tokenLength = 2;
                    op = ConditionOperator.NotEqualInsensitive;
                    return pos;
                }

                pos = _expression.IndexOf("<=");
                if (pos >= 0)
                {
                    tokenLength = 2;
                    op = ConditionOperator.LesserThanEqual;
                    return pos;
                }

                pos = _expression.IndexOf("<>");
                if (pos >= 0)
                {
                    tokenLength = 2;
                    op = ConditionOperator.NotEqualInsensitive;
                    return pos;
                }

                pos = _expression.IndexOf("=");
                if (pos >= 0)
                {
                    op = ConditionOperator.EqualInsensitive;
                    return pos;
                }

                pos = _expression.IndexOf(">");
                if (pos >= 0)
                {
                    op = ConditionOperator.GreaterThan;
                    return pos;
                }

                pos = _expression.IndexOf("<");
                if (pos >= 0)
                {
                    op = ConditionOperator.LesserThan;
                    return pos;
                }

                pos = _expression.IndexOf("[StartsWith]");
                if (pos >= 0)
                {
                    op = ConditionOperator.StartsWithInsensitive;
                    // The token length counts the brackets: "[StartsWith]" is 10 + 2 = 12
                    // characters, and "[StartsWithCS]" is 10 + 4 = 14.
                    tokenLength = ConditionOperator.StartsWith.ToString().Length + 2;
                    return pos;
                }

                pos = _expression.IndexOf("[StartsWithCS]");
                if (pos >= 0)
                {
                    op = ConditionOperator.StartsWith;
                    tokenLength = ConditionOperator.StartsWith.ToString().Length + 4;
                    return pos;
                }

                pos = _expression.IndexOf("[EndsWith]");
                if (pos >= 0)
                {
                    op = ConditionOperator.EndsWithInsensitive;
                    tokenLength = ConditionOperator.EndsWith.ToString().Length + 2;
                    return pos;
                }

                pos = _expression.IndexOf("[EndsWithCS]");
                if (pos >= 0)
                {
                    op = ConditionOperator.EndsWith;
                    tokenLength = ConditionOperator.EndsWith.ToString().Length + 4;
                    return pos;
                }

                pos = _expression.IndexOf("[Contains]");
                if (pos >= 0)
                {
                    op = ConditionOperator.ContainsInsensitive;
                    tokenLength = ConditionOperator.Contains.ToString().Length + 2;
                    return pos;
                }

                pos = _expression.IndexOf("[ContainsCS]");
                if (pos >= 0)
                {
                    op = ConditionOperator.Contains;
                    tokenLength = ConditionOperator.Contains.ToString().Length + 4;
                    return pos;
                }

                op = ConditionOperator.Undefined;
                tokenLength = 0;
                return -1;
            }

            /// <summary>
            /// While ClonedFrom is set, reads go to the template, so a clone shares the template's
            /// parsed Left, Operator, Right, ReverseResult, DefaultValue and Expression.
            /// </summary>
            public string Left
            {
                [DebuggerStepThrough]
                get
                {
                    if (ClonedFrom != null)
                    {
                        return ClonedFrom.Left;
                    }

                    return _left;
                }
            }

            public ConditionOperator Operator
            {
                [DebuggerStepThrough]
                get
                {
                    if (ClonedFrom != null)
                    {
                        return ClonedFrom.Operator;
                    }

                    return _operator;
                }
                [DebuggerStepThrough]
                set
                {
                    _operator = value;
                }
            }

            /// <summary>
            /// Set for conditions taken from a FONT tag, so that an ELSE can split the style along
            /// with the condition.
            /// </summary>
            internal Style FromStyle
            {
                get;
                set;
            }

            public string Right
            {
                [DebuggerStepThrough]
                get
                {
                    if (ClonedFrom != null)
                    {
                        return ClonedFrom.Right;
                    }

                    return _right;
                }
            }

            public bool ReverseResult
            {
                [DebuggerStepThrough]
                get
                {
                    if (ClonedFrom != null)
                    {
                        return ClonedFrom.ReverseResult;
                    }

                    return _reverseResult;
                }
                [DebuggerStepThrough]
                set
                {
                    _reverseResult = value;
                }
            }

            public bool DefaultValue
            {
                [DebuggerStepThrough]
                get
                {
                    if (ClonedFrom != null)
                    {
                        return ClonedFrom.DefaultValue;
                    }

                    return _defaultValue;
                }
                [DebuggerStepThrough]
                set
                {
                    _defaultValue = value;
                }
            }

            public string Expression
            {
                [DebuggerStepThrough]
                get
                {
                    if (ClonedFrom != null)
                    {
                        return ClonedFrom.Expression;
                    }

                    return _expression;
                }
                // The setter splits the expression at the operator into trimmed Left and Right
                // text. With no operator, the whole text is Left, Right stays as it was, and the
                // operator is Undefined. Example: "Count >= 3" gives Left "Count",
                // GreaterThanEqual and Right "3". When ConvertUtilities.Nullify returns null,
                // nothing is parsed.
                set
                {
                    _expression = ConvertUtilities.Nullify(value, true);

                    if (_expression != null)
                    {
                        ConditionOperator op;
                        int tokenLength;

                        int pos = GetOperator(out op, out tokenLength);

                        _operator = op;

                        if (pos >= 0)
                        {
                            _left = _expression.Substring(0, pos).Trim();
                            _right = _expression.Substring(pos + tokenLength).Trim();
                        }
                        else
                        {
                            _left = _expression;
                        }

                        // Members are parsed without throwing, and only when a target type is
                        // known. Without one, or when parsing fails, the side is evaluated at
                        // runtime from its text through Chunk.Evaluate.
                        _leftMembers = TargetType != null ? ParseMembers(TargetType, _left, false) : null;

                        if (TargetType != null && !String.IsNullOrEmpty(_right))
                        {
                            _rightMembers = ParseMembers(TargetType, _right, false);
                        }
                    }
                }
            }

            /// <summary>
            /// Turns one side of a condition, or one method argument, into a value. Literals are
            /// checked first: text starting with a digit is a number, NULL, TRUE and FALSE match in
            /// any case, quoted text is a string, and #...# text is converted to leftType. Anything
            /// else is a member path. With literalOnly it becomes a bound Chunk for later, and
            /// otherwise it is evaluated now against target.
            /// </summary>
            internal static object Evaluate(List<ChunkMember> members, string expression, Type targetType, object target, Type leftType, bool literalOnly)
            {
                if (String.IsNullOrEmpty(expression))
                {
                    return null;
                }

                char c = expression[0];
                // When leftType is given, it is the type of the other side, so the number is
                // converted to match it and no suffix is read. Otherwise the last character picks
                // the type: 5L Int64, 5uL UInt64, 5M decimal, 5D double, 5F float, 5S Int16, 5uS
                // UInt16, 5B byte, 5sB sbyte, 5U UInt32, and Int32 otherwise. A leading '-' or '.'
                // is not a digit, so such text takes the paths below.
                if (Char.IsDigit(c))
                {
                    c = expression[expression.Length - 1];
                    if (leftType == null)
                    {
                        switch (c)
                        {
                            case 'B':
                            case 'b':
                                leftType = typeof(byte);
                                if (expression.Length > 2)
                                {
                                    char d = expression[expression.Length - 2];
                                    if (d == 's' || d == 'S')
                                    {
                                        leftType = typeof(sbyte);
                                    }
                                }
                                break;

                            case 'M':
                            case 'm':
                                leftType = typeof(decimal);
                                break;

                            case 'D':
                            case 'd':
                                leftType = typeof(double);
                                break;

                            case 'F':
                            case 'f':
                                leftType = typeof(float);
                                break;

                            case 'S':
                            case 's':
                                leftType = typeof(Int16);
                                if (expression.Length > 2)
                                {
                                    char d = expression[expression.Length - 2];
                                    if (d == 'u' || d == 'U')
                                    {
                                        leftType = typeof(UInt16);
                                    }
                                }
                                break;

                            case 'L':
                            case 'l':
                                leftType = typeof(Int64);
                                if (expression.Length > 2)
                                {
                                    char d = expression[expression.Length - 2];
                                    if (d == 'u' || d == 'U')
                                    {
                                        leftType = typeof(UInt64);
                                    }
                                }
                                break;

                            case 'U':
                            case 'u':
                                leftType = typeof(UInt32);
                                break;

                            default:
                                leftType = typeof(Int32);
                                break;
                        }
                    }

                    return ConvertUtilities.ChangeType(expression, leftType);
                }

                // NULL, TRUE and FALSE are matched ignoring case, so "null" and "True" are
                // literals, not member names.
                string expressionToUpperInvariant = expression.ToUpperInvariant();

                if (expressionToUpperInvariant == "NULL")
                {
                    return null;
                }

                if (expressionToUpperInvariant == "TRUE")
                {
                    return true;
                }

                if (expressionToUpperInvariant == "FALSE")
                {
                    return false;
                }

                if (expression.Length >= 2)
                {
                    // Quoted text loses its quotes, and a backslash before the same quote
                    // character is removed, so 'it\'s' gives it's.
                    if (expression.StartsWith(@"""") && expression.EndsWith(@""""))
                    {
                        return expression.Substring(1, expression.Length - 2).Replace(@"\""", @"""");
                    }

                    if (expression.StartsWith(@"'") && expression.EndsWith(@"'"))
                    {
                        return expression.Substring(1, expression.Length - 2).Replace(@"\'", @"'");
                    }

                    // #...# text is converted to leftType, or kept as a string when there is none.
                    // A \# inside stands for '#'.
                    if (expression.StartsWith(@"#") && expression.EndsWith(@"#"))
                    {
                        if (leftType == null)
                        {
                            leftType = typeof(string);
                        }

                        return ConvertUtilities.ChangeType(expression.Substring(1, expression.Length - 2).Replace(@"\#", @"#"), leftType);
                    }
                }

                // literalOnly is used when parsing method arguments. The text becomes a Chunk, so
                // a leading '#' and a ':format' suffix apply. It is then bound against targetType
                // or, failing that, the target's runtime type, and binding errors throw. With
                // neither type, the Chunk keeps only its text.
                if (literalOnly)
                {
                    Chunk chunk = CreateChunk(true, expression);

                    // try to parse arguments
                    if (targetType == null && target != null)
                    {
                        targetType = target.GetType();
                    }

                    if (targetType != null)
                    {
                        chunk.Members = ParseMembers(targetType, chunk.Expression, true);
                    }

                    return chunk;
                }

                // The runtime case: walk the pre-bound members, or evaluate the text when there
                // are none.
                return Chunk.Evaluate(members, expression, target);
            }

            private List<ChunkMember> LeftMembers
            {
                [DebuggerStepThrough]
                get
                {
                    if (ClonedFrom != null)
                    {
                        return ClonedFrom._leftMembers;
                    }

                    return _leftMembers;
                }
            }

            private List<ChunkMember> RightMembers
            {
                [DebuggerStepThrough]
                get
                {
                    if (ClonedFrom != null)
                    {
                        return ClonedFrom._rightMembers;
                    }

                    return _rightMembers;
                }
            }

            private object EvaluateRight(object target, Type leftType)
            {
                // leftType carries the left value's type, so a numeric or #...# literal on the
                // right is converted to match it.
                return Evaluate(RightMembers, Right, null, target, leftType, false);
            }

            public bool Evaluate(object target, bool throwOnError)
            {
                // The non-throwing path re-enters with throwOnError true inside a try.
                // ReverseResult therefore applies there too, while DefaultValue is returned
                // unreversed on any exception.
                if (!throwOnError)
                {
                    try
                    {
                        return Evaluate(target, true);
                    }
                    catch
                    {
                        // discard exception if not requested, and use the condition's default value
                        return DefaultValue;
                    }
                }

                if (ReverseResult)
                {
                    return !InternalEvaluate(target);
                }

                return InternalEvaluate(target);
            }

            /// <summary>
            /// Compares Left and Right using the parsed operator, or tests Left alone for truth
            /// when there is no operator. A null target throws.
            /// </summary>
            private bool InternalEvaluate(object target)
            {
                if (target == null)
                {
                    throw new ArgumentNullException("target");
                }

                object left = Evaluate(LeftMembers, Left, null, target, null, false);
                object right;

                // A null left side can only satisfy equality tests. "== x" is true when the right
                // side evaluates to null, as the literal NULL does, and "!= x" when it does not.
                // Every other operator gives false.
                if (left == null)
                {
                    switch (Operator)
                    {
                        case ConditionOperator.NotEqual:
                        case ConditionOperator.NotEqualInsensitive:
                            right = EvaluateRight(target, null);
                            return right != null;

                        case ConditionOperator.Equal:
                        case ConditionOperator.EqualInsensitive:
                            right = EvaluateRight(target, null);
                            return right == null;

                        default:
                            return false;
                    }
                }
                // From here the left side is non-null, and its runtime type decides how the right
                // side is read and compared.
                Type leftType = left.GetType();
                right = EvaluateRight(target, leftType);
                switch (Operator)
                {
                    // Case-sensitive equality converts the right value to the left value's type
                    // with ConvertUtilities.ChangeType and then calls Equals.
                    case ConditionOperator.Equal:
                        right = ConvertUtilities.ChangeType(right, leftType);
                        return left.Equals(right);

                    // Insensitive equality compares strings ignoring case under the current
                    // culture, and for non-strings it acts as Equal. A right side that gives no
                    // string makes == false and != true.
                    case ConditionOperator.EqualInsensitive:
                        string stringLeft = left as String;
                        if (stringLeft == null)
                        {
                            right = ConvertUtilities.ChangeType(right, leftType);
                            return left.Equals(right);
                        }
                        string stringRight = ConvertUtilities.ChangeType<string>(right, (string)null);
                        if (stringRight == null)
                        {
                            return false;
                        }
                        return String.Compare(stringLeft, stringRight, StringComparison.CurrentCultureIgnoreCase) == 0;

                    case ConditionOperator.NotEqual:
                        right = ConvertUtilities.ChangeType(right, leftType);
                        return !left.Equals(right);

                    case ConditionOperator.NotEqualInsensitive:
                        stringLeft = left as String;
                        if (stringLeft == null)
                        {
                            right = ConvertUtilities.ChangeType(right, leftType);
                            return !left.Equals(right);
                        }
                        stringRight = ConvertUtilities.ChangeType<string>(right, (string)null);
                        if (stringRight == null)
                        {
                            return true;
                        }
                        return !(String.Compare(stringLeft, stringRight, StringComparison.CurrentCultureIgnoreCase) == 0);

                    // The text operators turn both sides into strings. A null or empty string on
                    // either side makes them false.
                    case ConditionOperator.Contains:
                    case ConditionOperator.ContainsInsensitive:
                        string context = ConvertUtilities.ChangeType<string>(left, (string)null);
                        if (String.IsNullOrEmpty(context))
                        {
                            return false;
                        }
                        string substring = ConvertUtilities.ChangeType<string>(right, (string)null);
                        if (String.IsNullOrEmpty(substring))
                        {
                            return false;
                        }
                        if (Operator == ConditionOperator.ContainsInsensitive)
                        {
                            return context.IndexOf(substring, StringComparison.CurrentCultureIgnoreCase) >= 0;
                        }
                        return context.IndexOf(substring, StringComparison.CurrentCulture) >= 0;

                    case ConditionOperator.EndsWith:
                    case ConditionOperator.EndsWithInsensitive:
                        context = ConvertUtilities.ChangeType<string>(left, (string)null);
                        if (String.IsNullOrEmpty(context))
                        {
                            return false;
                        }
                        substring = ConvertUtilities.ChangeType<string>(right, (string)null);
                        if (String.IsNullOrEmpty(substring))
                        {
                            return false;
                        }
                        if (Operator == ConditionOperator.EndsWithInsensitive)
                        {
                            return context.EndsWith(substring, StringComparison.CurrentCultureIgnoreCase);
                        }
                        return context.EndsWith(substring, StringComparison.CurrentCulture);

                    case ConditionOperator.StartsWith:
                    case ConditionOperator.StartsWithInsensitive:
                        context = ConvertUtilities.ChangeType<string>(left, (string)null);
                        if (String.IsNullOrEmpty(context))
                        {
                            return false;
                        }
                        substring = ConvertUtilities.ChangeType<string>(right, (string)null);
                        if (String.IsNullOrEmpty(substring))
                        {
                            return false;
                        }
                        if (Operator == ConditionOperator.StartsWithInsensitive)
                        {
                            return context.StartsWith(substring, StringComparison.CurrentCultureIgnoreCase);
                        }
                        return context.StartsWith(substring, StringComparison.CurrentCulture);

                    // Compare returns null when left is not IComparable, and every comparison with
                    // a null int? is false. Right is passed as evaluated, and built-in types throw
                    // from CompareTo when it has another type. The non-throwing path turns that
                    // into DefaultValue.
                    case ConditionOperator.GreaterThan:
                        return Compare(left, right) > 0;

                    case ConditionOperator.GreaterThanEqual:
                        return Compare(left, right) >= 0;

                    case ConditionOperator.LesserThan:
                        return Compare(left, right) < 0;

                    case ConditionOperator.LesserThanEqual:
                        return Compare(left, right) <= 0;
                }

                // With operator Undefined, the left value's truth is tested. A boolean is taken as
                // is, numbers and chars count when non-zero, strings when non-empty, a Guid when
                // not empty, a TimeSpan when not zero, a culture when it has a name, and a
                // sequence when it has at least one item. Types with no case here, such as float
                // or DateTime, give false.
                TypeCode typeCode = Type.GetTypeCode(leftType);
                switch (typeCode)
                {
                    case TypeCode.Boolean:
                        return (bool)left;

                    case TypeCode.Int32:
                        return ((int)left != 0);

                    case TypeCode.Int64:
                        return ((long)left != 0);

                    case TypeCode.Int16:
                        return ((short)left != 0);

                    case TypeCode.Byte:
                        return ((byte)left != 0);

                    case TypeCode.Char:
                        return ((char)left != 0);

                    case TypeCode.Decimal:
                        return ((decimal)left != 0);

                    case TypeCode.Double:
                        return ((double)left != 0);

                    case TypeCode.UInt16:
                        return ((UInt16)left != 0);

                    case TypeCode.UInt32:
                        return ((UInt32)left != 0);

                    case TypeCode.UInt64:
                        return ((UInt64)left != 0);

                    case TypeCode.SByte:
                        return ((sbyte)left != 0);

                    case TypeCode.String:
                        return (!String.IsNullOrEmpty((string)left));

                }

                if (left is Guid)
                {
                    return (Guid)left != Guid.Empty;
                }

                if (left is TimeSpan)
                {
                    return (TimeSpan)left != TimeSpan.Zero;
                }

                CultureInfo cultureInfo = left as CultureInfo;
                if (cultureInfo != null)
                {
                    return (!String.IsNullOrEmpty(cultureInfo.Name));
                }

                System.Collections.IEnumerable en = left as System.Collections.IEnumerable;
                if (en != null)
                {
                    foreach (object value in en)
                    {
                        return true;
                    }
                    return false;
                }

                return false;
            }

            private static int? Compare(object left, object right)
            {
                // Returns null rather than throwing when left cannot be compared.
                IComparable comp = left as IComparable;
                if (comp == null)
                {
                    return null;
                }

                return comp.CompareTo(right);
            }

            public bool Evaluate(object target)
            {
                // Non-throwing form: any failure gives DefaultValue.
                return this.Evaluate(target, false);
            }

            internal Condition Clone()
            {
                // Copies only the offsets, and everything parsed comes through ClonedFrom. The
                // constructor runs with no attributes, so the clone parses no expression of its
                // own.
                return new Condition(TargetType)
                {
                    ClonedFrom = this,
                    FalseLength = this.FalseLength,
                    FalseStartIndex = this.FalseStartIndex,
                    TrueLength = this.TrueLength,
                    TrueStartIndex = this.TrueStartIndex
                };
            }

            internal Condition ClonedFrom
            {
                get;
                set;
            }

            /// <summary>
            /// Growth state during the styled Evaluate: true while the true branch is open, false
            /// while the ELSE branch is open, and null when both are closed.
            /// </summary>
            internal bool? Updating
            {
                get;
                set;
            }

            public int TrueStartIndex
            {
                get;
                set;
            }

            public int TrueLength
            {
                get;
                set;
            }

            /// <summary>
            /// 0 means no ELSE. An ELSE found by ParseFromTags lies after TrueStartIndex, so its
            /// position is above 0.
            /// </summary>
            public int FalseStartIndex
            {
                get;
                set;
            }

            public int FalseLength
            {
                get;
                set;
            }

            public Type TargetType
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Formatting for a range of text, read from FONT and ELSE attributes as strings, which
        /// WpfStyle turns into WPF values. StartIndex and Length count in the stripped template for
        /// parsed styles and in the output for styles returned by Evaluate. On an output clone,
        /// ClonedFrom stays set only while the range is still growing.
        /// </summary>
        [DebuggerDisplay("Start:{StartIndex} Length:{Length} Family:{FontFamily} Color:{ForegroundBrush} Size:{FontSize} Stretch:{FontStretch} Weight:{FontWeight}")]
        public sealed class Style
        {
            /// <summary>
            /// Kept so that an ELSE can build the false-branch style from the same FONT attributes.
            /// </summary>
            private readonly IDictionary<string, string> _attributes;

            public Style(Type targetType)
                : this(targetType, null)
            {
            }

            public Style(Type targetType, IDictionary<string, string> attributes)
            {
                TargetType = targetType;

                _attributes = attributes;

                AddAttributes(attributes);
            }

            /// <summary>
            /// Every property is assigned on each call, and a key missing from the dictionary sets
            /// its property to the default given here, not back to its earlier value. Keys are
            /// case-insensitive when the dictionary comes from a tag.
            /// </summary>
            internal void AddAttributes(IDictionary<string, string> attributes)
            {
                FontFamily = GetAttribute(attributes, "family", null as string);
                FontSize = GetAttribute(attributes, "size", 0.0);
                FontStretch = GetAttribute(attributes, "stretch", null as string);
                FontStyle = GetAttribute(attributes, "style", null as string);
                FontWeight = GetAttribute(attributes, "weight", null as string);
                ForegroundBrush = GetAttribute(attributes, "color", null as string);

                // decorations is split on commas into a list of names, such as
                // Underline,Strikethrough giving two entries.
                TextDecorations = ConvertUtilities.SplitToList<string>(GetAttribute(attributes, "decorations", null as string), new char[] { ',' });
                TextTrimming = GetAttribute(attributes, "trimming", null as string);
                TextAlignment = GetAttribute(attributes, "alignment", null as string);
                FlowDirection = GetAttribute(attributes, "direction", null as string);

                LineHeight = GetAttribute(attributes, "lineheight", 0.0);

                MaxTextWidth = GetAttribute(attributes, "maxwidth", 0.0);
                MaxTextHeight = GetAttribute(attributes, "maxheight", 0.0);
                MaxLineCount = GetAttribute(attributes, "maxlinecount", 0);

                ConditionExpression = GetAttribute(attributes, "condition", null as string);
                ConditionDefaultValue = GetAttribute(attributes, "defaultValue", false);
            }

            internal IDictionary<string, string> OriginalAttributes
            {
                get
                {
                    return _attributes;
                }
            }

            /// <summary>
            /// The default value's type selects the conversion, so 0.0 reads "12" as a double and
            /// false reads a bool. A null dictionary or a missing key returns the default.
            /// </summary>
            internal static T GetAttribute<T>(IDictionary<string, string> atts, string name, T defaultValue)
            {
                if (atts == null)
                {
                    return defaultValue;
                }

                string value;
                if (!atts.TryGetValue(name, out value))
                {
                    return defaultValue;
                }

                return ConvertUtilities.ChangeType(value, defaultValue);
            }

            /// <summary>
            /// Gets the target type.
            /// </summary>
            /// <value>The type of the target.</value>
            public Type TargetType { get; private set; }

            internal Style ClonedFrom { get; set; }

            internal string ConditionExpression
            {
                get;
                set;
            }

            internal bool ConditionDefaultValue { get; set; }

            /// <summary>
            /// Gets the start index.
            /// </summary>
            /// <value>The start index.</value>
            public int StartIndex { get; internal set; }

            /// <summary>
            /// Gets the length.
            /// </summary>
            /// <value>The length.</value>
            public int Length { get; internal set; }

            /// <summary>
            /// Gets or sets the font family.
            /// </summary>
            /// <value>The font family.</value>
            public string FontFamily { get; set; }

            /// <summary>
            /// Gets or sets the size of the font.
            /// </summary>
            /// <value>The size of the font.</value>
            public double FontSize { get; set; }

            /// <summary>
            /// Gets or sets the stretch.
            /// </summary>
            /// <value>The stretch.</value>
            public string FontStretch { get; set; }

            /// <summary>
            /// Gets or sets the style.
            /// </summary>
            /// <value>The style.</value>
            public string FontStyle { get; set; }

            /// <summary>
            /// Gets or sets the weight.
            /// </summary>
            /// <value>The weight.</value>
            public string FontWeight { get; set; }

            /// <summary>
            /// Gets or sets the foreground brush.
            /// </summary>
            /// <value>The color.</value>
            public string ForegroundBrush { get; set; }

            /// <summary>
            /// Gets or sets the text trimming.
            /// </summary>
            /// <value>The text trimming.</value>
            public string TextTrimming { get; set; }

            /// <summary>
            /// Gets or sets the text alignment.
            /// </summary>
            /// <value>The text alignment.</value>
            public string TextAlignment { get; set; }

            /// <summary>
            /// Gets or sets the flow direction.
            /// </summary>
            /// <value>The flow direction.</value>
            public string FlowDirection { get; set; }

            /// <summary>
            /// Gets or sets the line height.
            /// </summary>
            /// <value>The line height.</value>
            public double LineHeight { get; set; }

            /// <summary>
            /// Gets or sets the maximum text width.
            /// </summary>
            /// <value>The maximum text width.</value>
            public double MaxTextWidth { get; set; }

            /// <summary>
            /// Gets or sets the maximum text height.
            /// </summary>
            /// <value>The maximum text height.</value>
            public double MaxTextHeight { get; set; }

            /// <summary>
            /// Gets or sets the maximum line count.
            /// </summary>
            /// <value>The maximum line count.</value>
            public int MaxLineCount { get; set; }

            /// <summary>
            /// Gets or sets the text decorations.
            /// </summary>
            /// <value>The text decorations.</value>
            public IList<string> TextDecorations { get; private set; }

            internal Condition GetCondition()
            {
                // A style with a condition attribute yields a Condition over its own range, and
                // the FromStyle link lets ParseFromTags split the style when an ELSE appears.
                // TargetType comes from the constructor, so the Expression assignment in the
                // initializer can bind members.
                if (String.IsNullOrEmpty(ConditionExpression))
                {
                    return null;
                }

                return new Condition(TargetType)
                {
                    FromStyle = this,
                    DefaultValue = this.ConditionDefaultValue,
                    Expression = ConditionExpression,
                    TrueStartIndex = this.StartIndex,
                    TrueLength = this.Length
                };
            }

            internal Style Clone()
            {
                // Copies the position and all formatting, with its own decorations list, and links
                // back through ClonedFrom. Attributes and condition settings are not copied, so
                // OriginalAttributes is null on a clone.
                Style s = new Style(TargetType);
                s.ClonedFrom = this;
                s.Length = Length;
                s.StartIndex = StartIndex;
                if (TextDecorations != null)
                {
                    s.TextDecorations = new List<string>(TextDecorations);
                }
                s.FontFamily = FontFamily;
                s.FontSize = FontSize;
                s.FontStretch = FontStretch;
                s.FontStyle = FontStyle;
                s.FontWeight = FontWeight;
                s.ForegroundBrush = ForegroundBrush;
                s.TextTrimming = TextTrimming;
                s.TextAlignment = TextAlignment;
                s.FlowDirection = FlowDirection;
                s.LineHeight = LineHeight;

                s.MaxTextHeight = MaxTextHeight;
                s.MaxTextWidth = MaxTextWidth;
                s.MaxLineCount = MaxLineCount;

                return s;
            }
        }

        /// <summary>
        /// One parsed tag. The name, upper-cased, is the text before the first space or tab, and
        /// the rest is read as attribute pairs and then unescaped. Start and End are offsets in the
        /// stripped text, and End stays 0 until a matching closing tag is seen.
        /// </summary>
        [DebuggerDisplay("Name:{Name} Start:{Start} End:{End}")]
        private class Tag
        {
            public readonly string Name;

            public Tag(string text)
            {
                int pos = text.IndexOfAny(new char[] { ' ', '\t' });
                if (pos < 0)
                {
                    Name = text.ToUpperInvariant();
                    // A tag with no attributes gets an empty case-insensitive dictionary rather
                    // than null.
                    Attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    return;
                }

                Name = text.Substring(0, pos).ToUpperInvariant();

                string attText = text.Substring(pos + 1).Trim();

                // The pair parser is given space as the separator, ' and " as quotes, and '='
                // between name and value.
                NameValueCollectionCollection nvc = new NameValueCollectionCollection(attText, new char[] { ' ' }, new char[] { '\'', '"' }, '=', true, false, true, false, false);

                Attributes = UnescapeAtts(nvc.ToDictionary<string>());
            }

            public IDictionary<string, string> Attributes
            {
                get;
                private set;
            }

            public int Start
            {
                get;
                set;
            }

            public int End
            {
                get;
                set;
            }
        }

        /// <summary>
        /// States of ParseTags: plain text, inside an opening tag, and inside a closing tag.
        /// </summary>
        private enum ParseState
        {
            Text = 0,
            Tag = 1,
            ClosingTag = 2
        }

        /// <summary>
        /// Builds a chunk from one literal or braced piece of text. For an expression, a leading
        /// '#' sets Decamelize, and the last ':' splits off a format unless a quote follows it, so
        /// a ':' inside a quoted argument stays in the expression. Example: "#Amount:N2" gives
        /// Expression "Amount", Format "{0:N2}" and Decamelize true. With no ':', the format is
        /// "{0}". With a quote after the ':', it stays null, and GetReturnValue then uses "{0}".
        /// </summary>
        internal static Chunk CreateChunk(bool inArg, string expression)
        {
            Chunk chunk = new Chunk();

            if (inArg)
            {
                // The braces are put back so that OriginalText has the same length as the template
                // text the piece came from.
                chunk.OriginalText = "{" + expression + "}";
            }
            else
            {
                chunk.OriginalText = expression;
            }

            if (inArg)
            {
                chunk.Expression = expression;
                if (chunk.Expression.StartsWith(Chunk.DecamelizePrefix))
                {
                    chunk.Decamelize = true;
                    chunk.Expression = chunk.Expression.Substring(1);
                }

                int pos = chunk.Expression.LastIndexOf(':');
                if (pos >= 0)
                {
                    if (chunk.Expression.IndexOfAny(new char[] { '\'', '"' }, pos + 1) < 0)
                    {
                        chunk.Format = "{0:" + chunk.Expression.Substring(pos + 1) + "}";
                        chunk.Expression = chunk.Expression.Substring(0, pos);
                    }
                }
                else
                {
                    chunk.Format = "{0}";
                }
            }
            return chunk;
        }

        /// <summary>
        /// Adds one piece found by Parse. Empty pieces, such as the inside of "{}", add no chunk.
        /// An expression is bound when a target type is known. If binding returns null, Expression
        /// reverts to the raw piece, with '#' and format included, for runtime evaluation.
        /// </summary>
        private static void HandleChunk(FormatEvaluator eval, bool inArg, string arg, Type targetType, bool throwOnError)
        {
            if (String.IsNullOrEmpty(arg))
            {
                return;
            }

            Chunk chunk = CreateChunk(inArg, arg);

            eval._chunks.Add(chunk);
            if (inArg)
            {
                if (targetType != null)
                {
                    // try to parse arguments
                    chunk.Members = ParseMembers(targetType, chunk.Expression, throwOnError);
                    if (chunk.Members == null)
                    {
                        chunk.Expression = arg;
                    }
                }
            }
            else
            {
                chunk.Static = arg;
            }
        }

        /// <summary>
        /// Chunks in template order; Evaluate concatenates their results.
        /// </summary>
        private readonly List<Chunk> _chunks;

        /// <summary>
        /// Parsed style templates with offsets in NormalizedFormatString. Evaluate only reads them
        /// and works on clones.
        /// </summary>
        private readonly List<Style> _styles;

        /// <summary>
        /// Parsed condition templates, including those from conditional FONT tags. Evaluate only
        /// reads them and works on clones.
        /// </summary>
        private readonly List<Condition> _conditions;
    }
}
