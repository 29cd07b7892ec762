/*
 * Checks the error pages over HTTP: an unknown path answers 302, and its target returns 404 with a
 * 404 heading; Error500 returns 500 with a matching heading.
 */
using System.Net;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalviNix.Tests
{
    public class ErrorPageTests
    {
        [Fact]
        public void MissingPageEndsInTheError404View()
        {
            var first = Site.Get("/no/such/page");
            Assert.Equal(HttpStatusCode.Found, first.StatusCode);
            // Site.Get does not follow redirects, so the Location header is requested by hand.
            var page = Site.Get(first.Headers.Location.OriginalString);
            Assert.Equal(HttpStatusCode.NotFound, page.StatusCode);
            Assert.Contains("<h1>404</h1>", page.Body());
        }

        [Fact]
        public void Error500Answers500()
        {
            var page = Site.Get("/Error/Error500");
            Assert.Equal(HttpStatusCode.InternalServerError, page.StatusCode);
            Assert.Contains("<h1>500</h1>", page.Body());
        }
    }
}
