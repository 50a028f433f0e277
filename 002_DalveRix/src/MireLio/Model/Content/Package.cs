/*
 * A content package from the catalogue; its logo is shown either from the network or from a
 * bundled file chosen by identifier.
 */
using System.Collections.Generic;

namespace MireLio.Model.Content
{
    public class Package
    {
        public int id { get; set; }
        public string name { get; set; }
        public string identifier { get; set; }
        public string display_name { get; set; }
        public string year_version { get; set; }
        public string logo { get; set; }
        public string expires_at { get; set; }
        public bool has_theory { get; set; }
        public bool topic_mapped { get; set; }
        public List<ExamContent> exam_contents { get; set; } = new List<ExamContent>();
        /// <summary>
        /// Unlike exam_contents, this has no initializer and stays null unless it is set.
        /// </summary>
        public List<RelatedPackage> related_packages { get; set; }

        /// <summary>
        /// True only when logo starts with "http", which also matches https; null or empty gives
        /// false.
        /// </summary>
        public bool hasNetworkLogo => !string.IsNullOrEmpty(logo) && logo.StartsWith("http");

        public string bundledLogoPath => MireLio.MainWindow.bundledLogoPathFor(identifier);
    }
}
