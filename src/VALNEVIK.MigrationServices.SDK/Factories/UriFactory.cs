/*
 * Builds absolute service URIs from a base address, a route and optional query parameters.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace VALNEVIK.MigrationServices.SDK.Factories
{
    public static class UriFactory
    {
        public static Uri BuildUri(string baseUrl, string path)
        {
            // Trims the slashes at the join so exactly one separates base and route; a null path
            // returns the base unchanged.
            var url = path != null ? string.Format("{0}/{1}", baseUrl.TrimEnd('/'), path.TrimStart('/')) : baseUrl;
            return new Uri(url);
        }

        public static Uri BuildUri(string baseUrl, string path, Dictionary<string, string> parameters)
        {
            var url = BuildUri(baseUrl, path);

            var nameValueCollection = HttpUtility.ParseQueryString(string.Empty);
            if (parameters != null)
            {
                foreach (var parameter in parameters)
                {
                    nameValueCollection.Add(parameter.Key, parameter.Value);
                }
            }

            // Replaces any query the path carried with the URL-encoded parameters. Null or empty
            // parameters leave an empty query.
            var uriBuilder = new UriBuilder(url) { Query = nameValueCollection.ToString() };
            
            return uriBuilder.Uri;
        }
    }
}
