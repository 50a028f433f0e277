/*
 * Checks that DeepLinkUriParser.extractExamReference, given the scheme "mirelio", pulls the exam
 * reference out of each accepted link form and returns null for everything else.
 */
using MireLio.Util.DeepLink;
using Xunit;

namespace DalveRix.Tests.Start
{
    // The start hands its first argument to DeepLinkUriParser to find the exam to open.
    public class DeepLinkUriParserTests
    {
        [Theory]
        [InlineData("mirelio://exam/ABC-123", "ABC-123")]
        [InlineData("mirelioexam://exam?reference=xy_9", "xy_9")]
        [InlineData("https://studyportal.example/deeplink/exam/R1", "R1")]
        public void extractsTheReferenceFromEachLinkForm(string link, string expected)
        {
            Assert.Equal(expected, DeepLinkUriParser.extractExamReference("mirelio", link));
        }

        /// <summary>
        /// An encoded slash inside the reference, another host, another path or plain text must
        /// each give null.
        /// </summary>
        [Theory]
        [InlineData("mirelio://other/ABC")]
        [InlineData("mirelio://exam/a%2Fb")]
        [InlineData("https://elsewhere.example/deeplink/exam/R1")]
        [InlineData("not a link")]
        public void refusesOtherLinks(string link)
        {
            Assert.Null(DeepLinkUriParser.extractExamReference("mirelio", link));
        }
    }
}
