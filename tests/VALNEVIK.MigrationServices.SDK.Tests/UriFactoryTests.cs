/*
 * Checks that BuildUri joins base and path without doubling the slash and appends the parameters
 * in order, encoding the space as +.
 */
using System.Collections.Generic;
using VALNEVIK.MigrationServices.SDK.Factories;
using Xunit;

namespace VALNEVIK.MigrationServices.SDK.Tests
{
    public class UriFactoryTests
    {
        [Fact]
        public void BuildUri_JoinsBaseAndPathAndAddsParameters()
        {
            var uri = UriFactory.BuildUri("http://host/api/", "/migrations", new Dictionary<string, string> { { "a", "1" }, { "b", "x y" } });

            Assert.Equal("http://host/api/migrations?a=1&b=x+y", uri.AbsoluteUri);
        }
    }
}
