/*
 * Pulls an exam reference out of a launch argument, or returns null. Two link forms are accepted:
 * a custom-scheme link with host "exam", and an https link on the public host under
 * /deeplink/exam. The reference comes from a path segment or a "reference" query parameter. It is
 * percent-decoded and trimmed, then must be 1 to 128 letters, digits, underscores or hyphens.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace MireLio.Util.DeepLink {
    public static class DeepLinkUriParser {
        private const string publicScheme = "mirelio";
        private const string legacyDefaultScheme = "mirelioexam";
        private const string publicHost = "studyportal.example";
        private static readonly Regex referencePattern = new Regex(@"^[A-Za-z0-9_-]+$");

        public static string extractExamReference(string schemeName, string rawArg) {
            if (string.IsNullOrWhiteSpace(rawArg)) return null;

            // Relative or malformed strings stop here, so the rest can rely on a parsed absolute
            // Uri.
            if (!Uri.TryCreate(rawArg.Trim(), UriKind.Absolute, out var uri)) return null;

            string reference = null;

            if (isCustomScheme(uri, schemeName)) {
                if (!"exam".Equals(uri.Host, StringComparison.OrdinalIgnoreCase)) return null;

                // Only the first segment is used, so any segments after it are ignored.
                reference = pathSegments(uri.AbsolutePath).FirstOrDefault();
                if (reference == null) {
                    reference = queryReference(uri);
                }
            }
            else if ("https".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase) &&
                     publicHost.Equals(uri.Host, StringComparison.OrdinalIgnoreCase)) {
                var segments = pathSegments(uri.AbsolutePath).ToArray();
                // Exactly three segments take the last one as the reference, and exactly two fall
                // back to the query. Any other shape leaves reference null.
                if (segments.Length == 3 &&
                    "deeplink".Equals(segments[0], StringComparison.OrdinalIgnoreCase) &&
                    "exam".Equals(segments[1], StringComparison.OrdinalIgnoreCase)) {
                    reference = segments[2];
                }
                else if (segments.Length == 2 &&
                         "deeplink".Equals(segments[0], StringComparison.OrdinalIgnoreCase) &&
                         "exam".Equals(segments[1], StringComparison.OrdinalIgnoreCase)) {
                    reference = queryReference(uri);
                }
            }

            reference = reference?.Trim();
            // The pattern check runs after decoding, so an encoded slash or space still fails it.
            if (string.IsNullOrEmpty(reference) || reference.Length > 128) return null;
            return referencePattern.IsMatch(reference) ? reference : null;
        }

        private static bool isCustomScheme(Uri uri, string schemeName) {
            if (!string.IsNullOrWhiteSpace(schemeName) &&
                schemeName.Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase)) {
                return true;
            }

            // When the caller's scheme is the public one, links using the legacy default scheme
            // are also accepted.
            return publicScheme.Equals(schemeName, StringComparison.OrdinalIgnoreCase) &&
                   legacyDefaultScheme.Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase);
        }

        private static System.Collections.Generic.IEnumerable<string> pathSegments(string path) {
            return (path ?? string.Empty)
                .Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(decodePathSegment);
        }

        private static string decodePathSegment(string segment) {
            try {
                return Uri.UnescapeDataString(segment);
            } catch {
                // A null segment leaves reference null, which the empty check then rejects.
                return null;
            }
        }

        private static string queryReference(Uri uri) {
            string query = uri.Query;
            if (string.IsNullOrEmpty(query)) return null;

            // The first pair whose decoded key is exactly "reference" (case-sensitive) wins. A key
            // with no '=' yields an empty value, which is rejected later.
            foreach (var pair in query.TrimStart('?').Split('&')) {
                var separator = pair.IndexOf('=');
                var key = separator < 0 ? pair : pair.Substring(0, separator);
                var value = separator < 0 ? string.Empty : pair.Substring(separator + 1);

                if ("reference".Equals(decodeQueryPart(key), StringComparison.Ordinal)) {
                    return decodeQueryPart(value);
                }
            }

            return null;
        }

        private static string decodeQueryPart(string value) {
            try {
                // Plus signs become spaces before percent-decoding, following form encoding.
                return Uri.UnescapeDataString((value ?? string.Empty).Replace('+', ' '));
            } catch {
                return null;
            }
        }
    }
}
