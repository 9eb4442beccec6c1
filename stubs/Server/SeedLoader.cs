// Business-server stand-in: reads the seed file that stands in for the business system's database
// (users, articles, stock, orders, registers, settings) and merges the Figurator seed section.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Logistik.Server
{
    public static class SeedLoader
    {
        /// <summary>Loads PATH as a JObject; a <c>seed.figurator.json</c> beside it or in its
        /// <c>Figurator/</c> folder is merged in (its top-level sections are added).</summary>
        public static JObject Load(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException($"Seed file not found: {path}", path);

            var seed = Parse(File.ReadAllText(path));
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            foreach (var extra in new[] { Path.Combine(dir, "seed.figurator.json"), Path.Combine(dir, "Figurator", "seed.figurator.json") })
            {
                if (File.Exists(extra))
                {
                    seed.Merge(Parse(File.ReadAllText(extra)), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Union });
                    break;
                }
            }
            return seed;
        }

        /// <summary>Parses JSON text; ISO dates and \/Date(ms)\/ dates both become DateTime values.</summary>
        public static JObject Parse(string json)
        {
            using var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.DateTime };
            return JObject.Load(reader);
        }
    }
}
