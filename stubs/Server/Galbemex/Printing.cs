// Business-server stand-in: the Galbemex printing and e-mail methods (PrintService label printing
// and templates, Logistik printer register, OO4Svc order acknowledgement / delivery note / pick list /
// delivery claim prints and e-mails). A print or e-mail is recorded as a job in the state.
using Newtonsoft.Json.Linq;

namespace Logistik.Server.Galbemex
{
    public static partial class GalbemexApi
    {
        static void AddPrinting()
        {
            Handlers["Logistik/GetPrinters"] = (s, req) =>
                Ok(new { Items = s.Items("printers").Select(q => Pick(q, "Name", "Description")) });

            // GET; the app reads the answer as a bare list of templates.
            Handlers["PrintService/GetTemplates"] = (s, req) =>
                new JObject { ["__list"] = new JArray(s.Items("labelTemplates").Select(q => Pick(q, "Id", "Name", "Description"))) };

            Handlers["PrintService/PrintArticle"] = PrintArticle;
            Handlers["OO4Svc/PrintOrderAck"] = (s, req) => PrintDocument(s, req, "Orderbekräftelse");
            Handlers["OO4Svc/PrintDeliveryNote"] = (s, req) => PrintDocument(s, req, "Följesedel");
            Handlers["OO4Svc/PrintPickList"] = (s, req) => PrintDocument(s, req, "Plocklista");
            Handlers["OO4Svc/PrintDeliveryClaim"] = (s, req) => PrintDocument(s, req, "Leveranskvittens");
        }

        /// <summary>PrintArticleRequest: ArticleNo, Template (name or id; empty: the user's standard
        /// template), PrinterName, Quantity (labels), UserId.</summary>
        static JObject PrintArticle(ServerState s, JObject req)
        {
            var a = s.Article(req.Str("ArticleNo"));
            if (a == null)
                return Fail($"Artikel {req.Str("ArticleNo")} finns inte");
            var user = s.Items("users").FirstOrDefault(u => (int?)u["Id"] == req.Int("UserId"));
            var template = req.Str("Template") ?? req.Str("TemplateName") ?? (string)user?["PrintServiceStandardTemplate"];
            var t = s.FindBy("labelTemplates", "Name", template) ?? s.FindBy("labelTemplates", "Id", template);
            if (t == null)
                return Fail($"Mallen '{template}' finns inte");
            var printer = req.Str("PrinterName") ?? req.Str("Printer") ?? (string)user?["ShipmentStandardPrinter"];
            if (s.FindBy("printers", "Name", printer) == null)
                return Fail($"Skrivaren '{printer}' finns inte");
            var copies = Math.Max(1, req.Int("Quantity", 1));
            s.List("printJobs").Add(new JObject
            {
                ["Printer"] = printer, ["Document"] = "Artikeletikett " + t["Name"], ["ArticleNo"] = a["ArticleNo"],
                ["Copies"] = copies, ["Time"] = DateTime.Now,
            });
            return Ok(new { Success = true });
        }

        /// <summary>Print*Request: DocumentNo (order no.), PrintDocument, PrinterName (empty: the
        /// user's standard printer, else the order's shipment printer, else the server's default
        /// printer), SendEmail, MailTo, Bcc, UserId. Answer: PrintSuccess /
        /// PrintError, EmailSuccess / EmailError.</summary>
        static JObject PrintDocument(ServerState s, JObject req, string document)
        {
            var docNo = (long?)req.Get("DocumentNo");
            var o = docNo == null ? null : s.Items("salesOrders").FirstOrDefault(q => (long?)q["OrderNo"] == docNo);
            if (o == null)
                return Fail($"{document} {req.Str("DocumentNo")}: ordern finns inte");

            var resp = new JObject { ["PrintSuccess"] = false, ["EmailSuccess"] = false, ["PrintError"] = null, ["EmailError"] = null };
            if (req.Bool("PrintDocument"))
            {
                var user = s.Items("users").FirstOrDefault(u => (int?)u["Id"] == req.Int("UserId"));
                var printer = new[] { req.Str("PrinterName"), (string)user?["ShipmentStandardPrinter"], (string)o["ShipmentPrinter"], (string)s.Section("server")["DefaultPrinter"] }
                    .FirstOrDefault(q => !string.IsNullOrWhiteSpace(q));
                if (s.FindBy("printers", "Name", printer) == null)
                    resp["PrintError"] = string.IsNullOrWhiteSpace(printer) ? "Ingen skrivare angiven" : $"Skrivaren '{printer}' finns inte";
                else
                {
                    PrintJob(s, printer, document, docNo.Value);
                    resp["PrintSuccess"] = true;
                }
            }
            if (req.Bool("SendEmail"))
            {
                var to = (req.Str("MailTo") ?? "").Trim();
                if (!to.Contains('@'))
                    resp["EmailError"] = string.IsNullOrEmpty(to) ? "E-postadress saknas" : $"Ogiltig e-postadress '{to}'";
                else
                {
                    s.List("sentEmails").Add(new JObject
                    {
                        ["To"] = to, ["Bcc"] = req.Str("Bcc"), ["Document"] = document, ["DocumentNo"] = docNo, ["Time"] = DateTime.Now,
                    });
                    resp["EmailSuccess"] = true;
                }
            }
            return Ok(resp);
        }
    }
}
