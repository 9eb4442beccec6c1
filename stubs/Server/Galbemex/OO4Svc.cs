// Business-server stand-in: the Galbemex "OO4Svc" (order-entry) service methods: settings,
// registers (ways of delivery, units, sellers), company info and the article calls.
using Newtonsoft.Json.Linq;

namespace Logistik.Server.Galbemex
{
    public static partial class GalbemexApi
    {
        /// <summary>GetRegisterRequest.Register numbers the app asks for → seed list.</summary>
        static readonly Dictionary<int, string> Registers = new Dictionary<int, string>
        {
            [11] = "waysOfDelivery",
        };

        static void AddOO4Svc()
        {
            // GetSettingsRequest: AccessKey. Answer: the seed's OO4 settings (SEARCH_ARTICLE_BOOKINGS,
            // FORCE_DELIVERED_QTY, USERS_MAP_TO_SALESMAN[_DEF], USERS_MAP_TO_OUR_REFERENCE[_DEF], and the
            // order documents ORDERACK / PICKLIST / DELIVERYNOTE {PRINT, SEND_EMAIL, DEFAULT_RECIPIENT, BCC}).
            Handlers["OO4Svc/GetSettings"] = (s, req) => Ok(s.Section("settings")["OO4"]?.DeepClone() as JObject ?? new JObject());

            // GetRegisterRequest: Register (11 = ways of delivery). Items: Code, Name.
            Handlers["OO4Svc/GetRegister"] = (s, req) =>
            {
                var no = req.Int("Register", -1);
                if (!Registers.TryGetValue(no, out var list))
                    return Fail($"Register {no} finns inte");
                return Ok(new { Register = no, Items = s.Items(list).Select(q => Pick(q, "Code", "Name")) });
            };

            Handlers["OO4Svc/GetUnits"] = (s, req) =>
                Ok(new { UnitTable = s.Items("units").Select(q => Pick(q, "Code", "Name", "NrOfDecimals")) });

            Handlers["OO4Svc/GetSellers"] = (s, req) =>
                Ok(new { Sellers = s.Items("sellers").Select(q => Pick(q, "Code", "Name", "IsSeller", "IsReference")) });

            Handlers["OO4Svc/GetCompanyInfo"] = (s, req) => Ok(s.Section("company").DeepClone() as JObject);

            Handlers["OO4Svc/Searcharticle"] = OO4SearchArticle;
            Handlers["OO4Svc/Getarticle"] = OO4GetArticle;
            Handlers["OO4Svc/Getarticles"] = OO4GetArticles;
            Handlers["OO4Svc/GetArticleBookings"] = OO4ArticleBookings;
        }
    }
}
