using System.Text.RegularExpressions;

namespace MireLio.Util
{
    // Prepares MathML in content HTML for the HTML renderer: the <annotation> parts (TeX source and
    // the like) are removed, and the <semantics> wrapper is dropped while its content is kept.
    public static class MathHtmlProcessor
    {
        public static string StripSemanticsAndAnnotations(string html)
        {
            if (string.IsNullOrEmpty(html)) return html;
            html = Regex.Replace(html, @"<annotation(-xml)?\b[^>]*>.*?</annotation(-xml)?>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            return Regex.Replace(html, @"</?semantics\b[^>]*>", "", RegexOptions.IgnoreCase);
        }
    }
}
