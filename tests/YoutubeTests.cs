/*
 * Checks that Youtube turns watch links, with v at any place in the query, and youtu.be short
 * links into embed and watch URLs; other query parameters are dropped, and text that is no link
 * gives an empty string.
 */
using RalviNix.Models;
using Xunit;

namespace RalviNix.Tests
{
    public class YoutubeTests
    {
        [Fact]
        public void EmbedAndPlayUrlsComeFromWatchAndShortLinks()
        {
            Assert.Equal("https://www.youtube.com/embed/abc123", Youtube.GetYoutubeEmbed("https://www.youtube.com/watch?feature=share&v=abc123"));
            // The t=5 parameter does not appear in the play URL.
            Assert.Equal("https://www.youtube.com/watch?v=abc123", Youtube.GetYoutubePlayUrl("https://www.youtube.com/watch?v=abc123&t=5"));
            Assert.Equal("https://www.youtube.com/embed/xyz789", Youtube.GetYoutubeEmbed("https://youtu.be/xyz789"));
            Assert.Equal("https://www.youtube.com/watch?v=xyz789", Youtube.GetYoutubePlayUrl("https://youtu.be/xyz789"));
        }

        [Fact]
        public void TextThatIsNoUrlGivesEmpty()
        {
            Assert.Equal("", Youtube.GetYoutubeEmbed("not a link"));
            // Empty input also gives an empty string.
            Assert.Equal("", Youtube.GetYoutubePlayUrl(""));
        }
    }
}
