// Business-server stand-in: PLACEHOLDER for the Figurator REST API routes. This file is replaced at
// merge by the Figurator helper's FiguratorApi.cs; it only keeps the server branch compiling.
using Newtonsoft.Json.Linq;

namespace Logistik.Server.Figurator
{
    public static class FiguratorApi
    {
        public static void Map(WebApplication app, Newtonsoft.Json.Linq.JObject seed)
        {
        }
    }
}
