/*
 * Turns question HTML into narration text and maps narrated phrases back onto the markup.
 * toPlainText removes script and style blocks and tags, decodes entities and collapses whitespace;
 * chunks splits that text into sentence-based pieces no longer than a limit. highlightPhrase
 * searches a character-mapped text built by mapText and wraps the matching source text in
 * highlight spans. mapText applies similar tag-to-space, decoding and whitespace rules while
 * recording where each output character came from, which is what lets the highlight land in the
 * original markup. The class holds no state beyond its precompiled regexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace MireLio.Util.ReadAloud
{
    /// <summary>
    /// Text logic for the learner audio feature.
    ///
    /// A question or explanation is rich HTML. Narrating or displaying the raw markup would
    /// read the tags aloud, so anything that speaks or selects text goes through
    /// <see cref="toPlainText"/> or <see cref="highlightPhrase"/> first.
    /// </summary>
    public static class ReadAloudContent
    {
        /// <summary>Default maximum length of a narrated chunk.</summary>
        public const int CHUNK_LENGTH = 100;

        /// <summary>
        /// Matches closing block tags and every form of br, so they become spaces and adjacent
        /// paragraphs do not run their words together.
        /// </summary>
        private static readonly Regex blockClose = new Regex(
            @"</(?:p|div|h[1-6]|li|br|tr)\s*>|<br\s*/?>",
            RegexOptions.IgnoreCase);
        /// <summary>
        /// Removes script and style elements with their contents; the backreference ties each
        /// opening tag to a closing tag of the same name, and the lazy match stops at the first
        /// one.
        /// </summary>
        private static readonly Regex nonSpoken = new Regex(
            @"<(script|style)[^>]*>.*?</\1>",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex tags = new Regex(@"<[^>]+>");
        private static readonly Regex whitespace = new Regex(@"\s+");
        /// <summary>
        /// A sentence runs from its first non-space character to the first . ! or ? followed by
        /// whitespace or the end, or else to the end of the text. "Costs 3.5 units. Pay now" yields
        /// "Costs 3.5 units." and "Pay now", because the dot in 3.5 is followed by a digit.
        /// </summary>
        private static readonly Regex sentence = new Regex(@"\S.*?(?:[.!?](?=\s|$)|$)", RegexOptions.Singleline);
        /// <summary>
        /// Splits markup into tag tokens and the runs of text between tags.
        /// </summary>
        private static readonly Regex htmlToken = new Regex(@"<[^>]+>|[^<]+", RegexOptions.Singleline);

        /// <summary>
        /// Records where one plain-text character came from: the index of its text token, plus the
        /// start and end offsets within that token of the source slice that produced it. When the
        /// character came from an entity, the slice is the whole entity.
        /// </summary>
        private class SourceCharacter
        {
            public int token;
            public int start;
            public int end;
        }

        /// <summary>
        /// characters holds one entry per character of text, in step with it, and an entry is null
        /// where a tag produced the space.
        /// </summary>
        private class MappedText
        {
            public string text;
            public List<Match> tokens;
            public List<SourceCharacter> characters;
        }

        /// <summary>
        /// Wraps the first occurrence of a currently narrated phrase in a highlight span,
        /// leaving every existing tag untouched on both sides of the match.
        ///
        /// The lookup runs against the plain text, which collapses entities and whitespace, so
        /// every plain-text character is traced back to characters and tag boundaries in the
        /// source markup. The spans are inserted around the phrase's original source text in
        /// each text token, so the markup stays properly nested.
        /// </summary>
        public static string highlightPhrase(string html, string phrase)
        {
            // Null or blank input comes back unchanged, except that a null html becomes an empty
            // string.
            if (string.IsNullOrWhiteSpace(html) || string.IsNullOrWhiteSpace(phrase)) return html ?? "";

            MappedText mapped = mapText(html);
            // The phrase is normalised the same way as the content, so entities or extra spaces in
            // it do not prevent a match.
            string plainPhrase = toPlainText(phrase);
            // Only the first case-insensitive occurrence is highlighted.
            int found = mapped.text.IndexOf(plainPhrase, StringComparison.OrdinalIgnoreCase);
            if (found < 0 || plainPhrase.Length == 0) return html;

            var changes = new Dictionary<int, Tuple<int, int>>();
            // For each text token, collects the smallest source range that covers every matched
            // character. Tag-produced spaces have no source and are skipped, so a phrase that
            // crosses a tag gives one range on each side. "<p>Two &amp; three</p>" with the phrase
            // "two & three" yields one range over all 15 characters of the text token.
            for (int position = found; position < found + plainPhrase.Length && position < mapped.characters.Count; position++)
            {
                SourceCharacter source = mapped.characters[position];
                if (source == null) continue;
                if (!changes.ContainsKey(source.token))
                {
                    changes[source.token] = Tuple.Create(source.start, source.end);
                }
                else
                {
                    var current = changes[source.token];
                    changes[source.token] = Tuple.Create(
                        Math.Min(current.Item1, source.start),
                        Math.Max(current.Item2, source.end));
                }
            }

            var insertions = new List<Tuple<int, string>>();
            foreach (KeyValuePair<int, Tuple<int, int>> change in changes)
            {
                Match token = mapped.tokens[change.Key];
                // The ranges are offsets inside the token, so the token's position in html is
                // added to get absolute insertion points.
                insertions.Add(Tuple.Create(token.Index + change.Value.Item2, "</span>"));
                insertions.Add(Tuple.Create(token.Index + change.Value.Item1,
                    "<span style=\"background-color: #FFF2B2; border-radius: 2px;\">"));
            }

            var result = new StringBuilder(html);
            // Inserting from the highest offset down keeps every lower offset valid, because each
            // insertion only shifts the text after it.
            foreach (Tuple<int, string> insertion in insertions.OrderByDescending(item => item.Item1))
            {
                result.Insert(insertion.Item1, insertion.Item2);
            }
            return result.ToString();
        }

        private static MappedText mapText(string html)
        {
            // Builds the plain text one character at a time from the token list, so that each
            // character keeps its source position.
            var tokens = htmlToken.Matches(html).Cast<Match>().ToList();
            var text = new StringBuilder();
            var characters = new List<SourceCharacter>();
            bool inNonSpoken = false;

            for (int tokenIndex = 0; tokenIndex < tokens.Count; tokenIndex++)
            {
                Match token = tokens[tokenIndex];
                if (token.Value.StartsWith("<", StringComparison.Ordinal))
                {
                    // A tag only switches the script/style flag on or off; text tokens read while
                    // the flag is set are skipped entirely.
                    if (Regex.IsMatch(token.Value, @"^<(script|style)\b", RegexOptions.IgnoreCase))
                        inNonSpoken = true;
                    else if (Regex.IsMatch(token.Value, @"</(script|style)\b", RegexOptions.IgnoreCase))
                        inNonSpoken = false;

                    // Tags separate words.
                    appendMapped(text, characters, ' ', null);
                    continue;
                }
                if (inNonSpoken) continue;

                for (int charIndex = 0; charIndex < token.Length;)
                {
                    int nextIndex = charIndex + 1;
                    // An entity is decoded as a unit when a ';' follows within 12 characters, and
                    // every character it decodes to maps to the whole entity; otherwise '&' stands
                    // alone. In "Two &amp; three", the '&' maps to start 4 and end 9.
                    if (token.Value[charIndex] == '&')
                    {
                        int semicolon = token.Value.IndexOf(';', charIndex + 1);
                        if (semicolon > charIndex && semicolon - charIndex <= 12)
                            nextIndex = semicolon + 1;
                    }

                    string decoded = WebUtility.HtmlDecode(token.Value.Substring(charIndex, nextIndex - charIndex));
                    for (int decodedIndex = 0; decodedIndex < decoded.Length; decodedIndex++)
                    {
                        char character = decoded[decodedIndex];
                        appendMapped(text, characters, character, new SourceCharacter
                        {
                            token = tokenIndex,
                            start = charIndex,
                            end = nextIndex,
                        });
                    }
                    charIndex = nextIndex;
                }
            }

            // Trailing whitespace is removed from the text and the position list together, so both
            // keep the same length.
            while (text.Length > 0 && char.IsWhiteSpace(text[text.Length - 1]))
            {
                text.Length--;
                characters.RemoveAt(characters.Count - 1);
            }

            return new MappedText { text = text.ToString(), tokens = tokens, characters = characters };
        }

        /// <summary>
        /// Each appended character adds exactly one position. Leading whitespace is dropped, and a
        /// run of whitespace collapses to one space that keeps the source of its first character,
        /// so "a\n  b" maps to "a b".
        /// </summary>
        private static void appendMapped(StringBuilder builder, List<SourceCharacter> positions, char character, SourceCharacter source)
        {
            if (char.IsWhiteSpace(character))
            {
                if (builder.Length == 0 || builder[builder.Length - 1] == ' ') return;
                builder.Append(' ');
                positions.Add(source);
                return;
            }

            builder.Append(character);
            positions.Add(source);
        }

        public static string toPlainText(string html)
        {
            if (string.IsNullOrWhiteSpace(html)) return "";
            // Script and style blocks are removed first so their contents are never read as text.
            // Entities are decoded only after tags are removed, so escaped markup such as
            // "&lt;b&gt;" survives as literal text.
            string withoutHidden = nonSpoken.Replace(html, " ");
            string withBreaks = blockClose.Replace(withoutHidden, " ");
            string withoutTags = tags.Replace(withBreaks, " ");
            string decoded = WebUtility.HtmlDecode(withoutTags);
            // Whitespace, including decoded non-breaking spaces, collapses to single spaces before
            // the final trim.
            return whitespace.Replace(decoded, " ").Trim();
        }

        /// <summary>
        /// Splits plain text into sentence-level chunks, each at most maxCharacters long.
        /// A sentence longer than that is cut at the last space that fits.
        /// </summary>
        public static List<string> chunks(string html, int maxCharacters = CHUNK_LENGTH)
        {
            // Works on the normalised text, so chunk boundaries never fall inside markup.
            string plain = toPlainText(html);
            var result = new List<string>();
            if (plain.Length == 0) return result;

            var spans = new List<Tuple<int, int>>();
            foreach (Match match in sentence.Matches(plain))
            {
                // Each sentence match is trimmed to its non-space extent, and a match that is left
                // empty is dropped.
                int start = match.Index;
                int end = match.Index + match.Length;
                while (start < end && char.IsWhiteSpace(plain[start])) start++;
                while (end > start && char.IsWhiteSpace(plain[end - 1])) end--;
                if (start < end) spans.Add(Tuple.Create(start, end));
            }

            // A chunk is one utterance, so sentences accumulate until another would overflow it.
            int chunksStart = -1;
            // chunksStart and chunkEnd mark a pending run of whole sentences in plain, with the
            // spaces between them included; -1 means nothing is pending.
            int chunkEnd = -1;
            foreach (Tuple<int, int> span in spans)
            {
                int spanStart = span.Item1;
                // A sentence longer than the limit is cut first, and any pending run is flushed
                // before it so the output stays in order. The cut falls at the last space at or
                // before the limit, or exactly at the limit if there is none. With a limit of 10,
                // "Alpha beta gamma." gives "Alpha beta" and leaves "gamma." pending.
                while (span.Item2 - spanStart > maxCharacters)
                {
                    int hardEnd = spanStart + maxCharacters;
                    int boundary = plain.LastIndexOf(' ', Math.Min(hardEnd, plain.Length - 1));
                    if (boundary <= spanStart) boundary = hardEnd;

                    if (chunksStart >= 0)
                    {
                        result.Add(plain.Substring(chunksStart, chunkEnd - chunksStart));
                        chunksStart = -1;
                    }
                    result.Add(plain.Substring(spanStart, boundary - spanStart));
                    spanStart = boundary;
                    while (spanStart < span.Item2 && plain[spanStart] == ' ') spanStart++;
                }

                // A sentence that would push the pending run past the limit flushes the run and
                // starts a new one. With a limit of 100, sentences of 60 and 50 characters
                // separated by one space span 111, so they become two chunks.
                if (chunksStart >= 0 && span.Item2 - chunksStart > maxCharacters)
                {
                    result.Add(plain.Substring(chunksStart, chunkEnd - chunksStart));
                    chunksStart = -1;
                }
                if (chunksStart < 0) chunksStart = spanStart;
                chunkEnd = span.Item2;
            }
            // Flushes whatever is still pending after the last sentence.
            if (chunksStart >= 0) result.Add(plain.Substring(chunksStart, chunkEnd - chunksStart));

            // Drops any empty pieces a cut may leave.
            result.RemoveAll(string.IsNullOrWhiteSpace);
            return result;
        }
    }
}
