using System;
using System.Collections.Generic;
using System.Linq;
using Logistik.Controllers;
using Logistik.Models;
using Logistik.Models.OrderEntry;
using static Logistik.OOApplication;

namespace Logistik.Helpers
{
    /// <summary>
    /// Conversions between the service contracts, the orders stored on the device and the
    /// order-entry screens, and the price, discount and quantity rules of order entry and picking.
    /// </summary>
    public static class OrderHelper
    {
        /// <summary>
        /// An order chosen to be copied into a new one. Without CopyPrices the new rows get the
        /// server's prices again.
        /// </summary>
        public class CopyOrder
        {
            public Models.OrderEntry.View.Order OrderToCopy { get; set; }

            public bool CopyPrices { get; set; }
        }

        public class DiscountModel
        {
            /// <summary>
            /// None, Percent, Currency and NewPrice are the choices of the discount_type list, in
            /// that order. Amountdiscount marks a row whose price the server sets.
            /// </summary>
            public enum DiscountType
            {
                None,
                Percent,
                Currency,
                NewPrice,
                Amountdiscount
            }

            /// <summary>
            /// The discount type of a discount_type list entry, matched on the type's name or on
            /// the Swedish label; anything else (also null) is None.
            /// </summary>
            public static DiscountType getDiscountTypeByString(string text)
            {
                if (string.IsNullOrWhiteSpace(text))
                    return DiscountType.None;

                var value = text.Trim();
                if (Enum.TryParse(value, true, out DiscountType type))
                    return type;

                switch (value.ToLowerInvariant())
                {
                    case "procent":
                    case "%":
                        return DiscountType.Percent;
                    case "kronor":
                    case "belopp":
                    case "kr":
                        return DiscountType.Currency;
                    case "nytt pris":
                    case "pris":
                        return DiscountType.NewPrice;
                    default:
                        return DiscountType.None;
                }
            }
        }

        #region Order entry

        /// <summary>
        /// The unit price after the discount: Percent takes that share off, Currency takes the
        /// amount off, NewPrice and the others keep the price.
        /// </summary>
        internal static decimal? CalcPriceAfterDiscount(decimal? price, decimal? discount, DiscountModel.DiscountType type)
        {
            switch (type)
            {
                case DiscountModel.DiscountType.Percent:
                    return (price ?? 0) - (price ?? 0) * ((discount ?? 0) / 100);
                case DiscountModel.DiscountType.Currency:
                    return price - (discount ?? 0);
                default:
                    return price;
            }
        }

        /// <summary>
        /// Row total: the calculated (discounted) price times the quantity, or the price when no
        /// calculated price is set; null when the row has no price.
        /// </summary>
        public static decimal? CalcRowTotalAfterChanged(Models.OrderEntry.View.Order.OrderLine line, decimal quantity)
        {
            var price = line.CalculatedPrice ?? line.Price;
            if (!price.HasValue)
                return null;
            return price.Value * quantity;
        }

        /// <summary>
        /// The row number after the highest one in use.
        /// </summary>
        public static int GetNextRowNumber(int currentMax)
        {
            return currentMax + 1;
        }

        /// <summary>
        /// Deletes a saved order with its rows and head from the device.
        /// </summary>
        public static void DismissOrder(int orderId)
        {
            SQLiteController.DeleteOrderLinesByOrderId(orderId);
            SQLiteController.DeleteOrderHeadByOrderId(orderId);
            SQLiteController.DeleteOrder_OrderEntrySqlite(orderId);
        }

        /// <summary>
        /// What a scan of the article adds to the quantity on the quantity screen, from the
        /// order-entry setting IncreaseScanningMethod: WithZero adds nothing, WithOne (also when
        /// the setting is missing) adds 1. The quantity modes take their amount from a scanned
        /// quantity, which a plain article barcode does not carry, so they give null.
        /// </summary>
        public static decimal? GetQuantity_Settings_IncreaseMode()
        {
            var setting = OOApplicationData.Instance.SettingsOO4?.INCREASE_SCANNING_METHOD;
            var method = setting.HasValue ? (IncreaseScanningMethod)setting.Value : IncreaseScanningMethod.WithOne;
            switch (method)
            {
                case IncreaseScanningMethod.WithZero:
                    return 0;
                case IncreaseScanningMethod.WithOne:
                    return 1;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The order-entry settings of the server's answer; a setting the server does not send
        /// stays null.
        /// </summary>
        public static SettingsModel CreateSettingsModelFromResponse(OO4Service.GetSettingsResponse resp)
        {
            return new SettingsModel
            {
                FORCE_DELIVERED_QTY = resp.FORCE_DELIVERED_QTY,
                SEARCH_ARTICLE_BOOKINGS = resp.SEARCH_ARTICLE_BOOKINGS,
                INCREASE_SCANNING_METHOD = resp.INCREASE_SCANNING_METHOD,
                USERS_MAP_TO_SALESMAN = resp.USERS_MAP_TO_SALESMAN,
                USERS_MAP_TO_SALESMAN_DEF = resp.USERS_MAP_TO_SALESMAN_DEF,
                USERS_MAP_TO_OUR_REFERENCE = resp.USERS_MAP_TO_OUR_REFERENCE,
                USERS_MAP_TO_OUR_REFERENCE_DEF = resp.USERS_MAP_TO_OUR_REFERENCE_DEF,
                ORDERACK = resp.ORDERACK,
                PICKLIST = resp.PICKLIST,
                DELIVERYNOTE = resp.DELIVERYNOTE
            };
        }

        public static OO4Service.CreateCustomerRequest CreateCustomerRequestFromObject(Models.OrderEntry.View.Customer customer)
        {
            return new OO4Service.CreateCustomerRequest
            {
                AccessKey = ServiceHelper.GetActiveOO4Server()?.AccessKey,
                Nr = customer.Nr,
                Name = customer.Name,
                OrganisationNo = customer.OrganisationNo,
                EmailAddress = customer.EmailAddress,
                Telephone = customer.Telephone,
                Telephone2 = customer.Telephone2,
                MobileTelephone = customer.MobileTelephone,
                Fax = customer.Fax,
                Address = customer.Address,
                Address2 = customer.Address2,
                ZipCode = customer.ZipCode,
                City = customer.City,
                CountryCode = customer.CountryCode,
                Country = customer.Country,
                DeliveryName = customer.DeliveryName,
                DeliveryAddress = customer.DeliveryAddress,
                DeliveryAddress2 = customer.DeliveryAddress2,
                DeliveryZipCode = customer.DeliveryZipCode,
                DeliveryCity = customer.DeliveryCity,
                DeliveryCountryCode = customer.DeliveryCountryCode,
                DeliveryCountry = customer.DeliveryCountry,
                Currency = customer.Currency
            };
        }

        /// <summary>
        /// The head of an order update for the server, from the head stored on the device. The
        /// order number tells the server which order to update.
        /// </summary>
        public static OO4Service.CreateOrderRequest CreateOrderHeadForRequest(Models.OrderEntry.Order.OrderHead head)
        {
            return new OO4Service.CreateOrderRequest
            {
                AccessKey = ServiceHelper.GetActiveOO4Server()?.AccessKey,
                OrderNr = head.ordernr,
                CustomerNr = head.kundnr,
                DeliveryDate = head.levdatum != DateTime.MinValue ? head.levdatum : (DateTime?)null,
                YourOrderNr = head.ertordernr ?? string.Empty,
                YourReferens = head.erref ?? string.Empty,
                OurReferens = head.varref ?? string.Empty,
                Seller = head.saljare_kod ?? string.Empty,
                DeliveryWay = head.levsatt ?? string.Empty,
                Delivered = head.levererad,
                Cancelled = head.makulerad,
                Not_Done = head.ej_klar,
                DeliveryNote = head.foljesedel,
                Picklist = head.plocklista,
                OrderAck = head.ordererkannande,
                ExtraDocument = head.extradokument,
                Address = head.adress,
                Address2 = head.adress2,
                City = head.ort,
                ZipCode = head.postnr,
                CountryCode = head.landkod,
                Country = head.land,
                DeliveryName = head.levnamn,
                DeliveryAddress = head.levadress,
                DeliveryAddress2 = head.levadress2,
                DeliveryZipCode = head.levpostnr,
                DeliveryCity = head.levort,
                DeliveryCountryCode = head.levlandkod,
                DeliveryCountry = head.levland,
                Project = head.projekt,
                ProfitCentre = head.resultatenhet
            };
        }

        /// <summary>
        /// The rows of an order for the server, with the same price and delivered-quantity rules
        /// as a new order: a percent or currency discount is sent as such, NewPrice sends the row
        /// price, the other types let the server price the row. Rows marked DoNotSaveToGalbemex
        /// are left out.
        /// </summary>
        public static IEnumerable<OO4Service.CreateOrderRequestRows> CreateOrderRowsForSendingRequest(IEnumerable<Models.OrderEntry.Order.OrderLine> lines)
        {
            var rows = new List<OO4Service.CreateOrderRequestRows>();
            if (lines == null)
                return rows;

            var settings = OOApplicationData.Instance.SettingsOO4;
            bool forceDelivered = settings?.FORCE_DELIVERED_QTY != null && settings.FORCE_DELIVERED_QTY == (int)Defs.ForceOrderDeliveryMode.SetAsDelivered;

            foreach (var item in lines.OrderBy(x => x.RowNumber))
            {
                if (item.Removed || item.LineSaveState == Defs.LineSaveStates.DoNotSaveToGalbemex)
                    continue;

                if (item.RowType == Defs.TypeOfRow.Text)
                {
                    rows.Add(new OO4Service.CreateOrderRequestRows { Text = item.Description });
                    continue;
                }

                var price = new OO4Service.CreateOrderRequestRowPriceData();
                switch (item.DiscountType)
                {
                    case DiscountModel.DiscountType.Currency:
                        price.DiscountCurrency = item.Discount;
                        break;
                    case DiscountModel.DiscountType.Percent:
                        price.DiscountPercent = item.Discount;
                        break;
                    case DiscountModel.DiscountType.NewPrice:
                        price.Price = item.Price;
                        break;
                }

                rows.Add(new OO4Service.CreateOrderRequestRows
                {
                    ArticleNr = item.ArtNr,
                    QtyOrdered = item.QuantityOrdered,
                    QtyDelivered = forceDelivered ? item.QuantityOrdered : null,
                    Price = price,
                    ExtraTexts = item.TextRow
                });
            }
            return rows;
        }

        /// <summary>
        /// The orders of an order search as the list shows them; no answer gives an empty list.
        /// </summary>
        public static List<OO4Service.SearchOrderModelResponse> ConvertOrdersResponse(List<OO4Service.SearchOrderModelResponse> items)
        {
            return items == null ? new List<OO4Service.SearchOrderModelResponse>() : new List<OO4Service.SearchOrderModelResponse>(items);
        }

        /// <summary>
        /// The documents of an order as the OO4 settings ORDERACK, PICKLIST and DELIVERYNOTE give
        /// them; a document is made when it is printed or e-mailed.
        /// </summary>
        public static void SetDocumentsFromSettings(Models.OrderEntry.Order.OrderHead head)
        {
            var settings = OOApplicationData.Instance.SettingsOO4;
            (head.ordererkannande_skriv_ut, head.ordererkannande_skicka_epost, head.ordererkannande_epost_adress, head.ordererkannande_bcc) = DocumentFromSettings(settings?.ORDERACK, head.epost);
            (head.plocklista_skriv_ut, head.plocklista_skicka_epost, head.plocklista_epost_adress, head.plocklista_bcc) = DocumentFromSettings(settings?.PICKLIST, head.epost);
            (head.foljesedel_skriv_ut, head.foljesedel_skicka_epost, head.foljesedel_epost_adress, head.foljesedel_bcc) = DocumentFromSettings(settings?.DELIVERYNOTE, head.epost);
            head.ordererkannande = head.ordererkannande_skriv_ut == true || head.ordererkannande_skicka_epost == true;
            head.plocklista = head.plocklista_skriv_ut == true || head.plocklista_skicka_epost == true;
            head.foljesedel = head.foljesedel_skriv_ut == true || head.foljesedel_skicka_epost == true;
        }

        /// <summary>
        /// One document's setting: PRINT (PrintModes) says whether it is printed; it is e-mailed
        /// to DEFAULT_RECIPIENT (see GetDefaultEmailAddress) with BCC as copy when SEND_EMAIL
        /// (SendEmailFlagModes) is Always, or WhenEmailAvailable and there is an address.
        /// </summary>
        private static (bool?, bool?, string, string) DocumentFromSettings(OO4Service.GetSettingsResponseDocument setting, string customerEmail)
        {
            var address = GetDefaultEmailAddress(setting?.DEFAULT_RECIPIENT, customerEmail);
            var email = (SendEmailFlagModes)(setting?.SEND_EMAIL ?? 0);
            return (setting?.PRINT == (int)PrintModes.Always,
                email == SendEmailFlagModes.Always || (email == SendEmailFlagModes.WhenEmailAvailable && address.Length > 0),
                address, setting?.BCC ?? string.Empty);
        }

        #endregion

        #region Packages and picking

        /// <summary>
        /// The article lines of an order put into packages (KolliNr) as the kolli mode says: by
        /// the user (UseManually: the lines put in a package, the others are not packed), all in
        /// one (UseManuallyCreateOne), or by the automatic mode (CreateAutomatically: one for the
        /// order or one per line, in row order); None packs nothing.
        /// </summary>
        public static List<Models.OrderEntry.View.Order.OrderLine> CreateKolliLines(List<Models.OrderEntry.View.Order.OrderLine> lines, Defs.OrderOnlineUseKolliMode mode, Defs.KolliAutomaticMode automaticMode)
        {
            var articles = lines.Where(x => x.RowType == Defs.TypeOfRow.art).OrderBy(x => x.RowNumber).ThenBy(x => x.Id).ToList();
            switch (mode)
            {
                case Defs.OrderOnlineUseKolliMode.UseManually:
                    return articles.Where(x => x.KolliNr > 0).ToList();
                case Defs.OrderOnlineUseKolliMode.UseManuallyCreateOne:
                    articles.ForEach(x => x.KolliNr = 1);
                    return articles;
                case Defs.OrderOnlineUseKolliMode.CreateAutomatically:
                    for (int i = 0; i < articles.Count; i++)
                        articles[i].KolliNr = automaticMode == Defs.KolliAutomaticMode.OneKolliForeachArticle ? i + 1 : 1;
                    return articles;
                default:
                    return new List<Models.OrderEntry.View.Order.OrderLine>();
            }
        }

        /// <summary>
        /// One package per package number of the rows, each row becoming a package line. The
        /// package count is 1 and the weight is the sum of the rows' weights.
        /// </summary>
        public static TKolli[] CreateKolliFromOrderLines(List<Models.OrderEntry.View.Order.OrderLine> lines)
        {
            if (lines == null || !lines.Any())
                return new TKolli[] { };

            return lines.GroupBy(x => x.KolliNr).Select(g => new TKolli
            {
                nr = g.Key,
                antal = 1,
                bruttovikt = WeightText(g.Sum(x => x.Weight ?? 0)),
                nettovikt = WeightText(g.Sum(x => x.Weight ?? 0)),
                bastfore = string.Empty,
                batchnr = string.Empty,
                bruttovolym = string.Empty,
                nettovolym = string.Empty,
                flakmeter = string.Empty,
                forpfulltext = string.Empty,
                forpkod = string.Empty,
                kolliidentitet = string.Empty,
                rader = g.Select(x => new TKolliRad
                {
                    Artnr = x.ArtNr ?? string.Empty,
                    Name = x.Description ?? string.Empty,
                    Quantity = Convert.ToDouble(x.QuantityOrdered ?? 0),
                    GalbemexRowNumber = x.GalbemexRowNumber,
                    Batchnr = string.Empty,
                    Serial = string.Empty,
                    DueDate = string.Empty
                }).ToArray()
            }).ToArray();
        }

        private static string WeightText(decimal weight)
        {
            return weight == 0 ? string.Empty : weight.ToString(System.Globalization.CultureInfo.GetCultureInfo("sv-SE"));
        }

        /// <summary>
        /// One package per package number of the package rows, with the rows' batch, serial and
        /// due date.
        /// </summary>
        public static TKolli[] ConvertKolliToKolliRequest(List<KolliRowModel> kolliRows)
        {
            if (kolliRows == null || !kolliRows.Any())
                return new TKolli[] { };

            return kolliRows.GroupBy(x => x.KolliNr).Select(g => new TKolli
            {
                nr = g.Key,
                antal = 1,
                bruttovikt = WeightText(g.Sum(x => x.Weight)),
                nettovikt = WeightText(g.Sum(x => x.Weight)),
                bastfore = string.Empty,
                batchnr = string.Empty,
                bruttovolym = string.Empty,
                nettovolym = string.Empty,
                flakmeter = string.Empty,
                forpfulltext = string.Empty,
                forpkod = string.Empty,
                kolliidentitet = string.Empty,
                rader = g.Select(x => new TKolliRad
                {
                    Artnr = x.Articlenr ?? string.Empty,
                    Name = x.Articlename ?? string.Empty,
                    Quantity = Convert.ToDouble(x.Quantity),
                    GalbemexRowNumber = x.GalbemexRowNumber,
                    Batchnr = x.Batchnr ?? string.Empty,
                    Serial = x.Serial ?? string.Empty,
                    DueDate = x.DueDate ?? string.Empty
                }).ToArray()
            }).ToArray();
        }

        /// <summary>
        /// The picklist report of an order: its packages (package type text turned into the
        /// package code) with their rows. A package row without a row number takes the number of
        /// the order row with the same article. The send date is the latest package send date, or
        /// now without packages.
        /// </summary>
        public static LogistikService.ReportPicklistRequest ReportPicklistCreateFrom(List<OrderLineModel> orderItems, OrderModel order, List<KolliModel> listKolli)
        {
            var kolli = new List<TKolli>();
            foreach (var item in listKolli ?? new List<KolliModel>())
            {
                if (item.KolliRows != null && orderItems != null)
                {
                    foreach (var row in item.KolliRows.Where(r => r.GalbemexRowNumber == 0))
                    {
                        var orderRow = orderItems.FirstOrDefault(o => o.ProductNo == row.Articlenr);
                        if (orderRow != null)
                            row.GalbemexRowNumber = orderRow.OrderLineNo;
                    }
                }

                var code = Globals.Instance.ServerGeneralSettings?.PackagesGalbemex?.Where(x => x.text == item.PackageType).Select(q => q.code).FirstOrDefault();
                var k = ApplicationController.ToKolliItem(item, code);
                k.nr = item.KolliNr;
                kolli.Add(k);
            }

            DateTime sendDate = listKolli != null && listKolli.Count > 0 ? listKolli.Max(x => x.SendingDate) : DateTime.Now;

            return new LogistikService.ReportPicklistRequest
            {
                AccessKey = ServiceHelper.GetActiveLogistikServer()?.AccessKey ?? string.Empty,
                UserId = ApplicationController.GetCurrentUsersId(),
                Username = ApplicationController.CurrentUser.Username,
                KolliData = WS.OrderHelper2.ToKolliItems(kolli.ToArray()),
                DocumentNo = Convert.ToInt64(order.OrderNo),
                Printername = string.Empty,
                SendDate = sendDate,
                IsMaster = true
            };
        }

        /// <summary>
        /// The delivered rows of an order for the delivery report: each article row with the
        /// quantity the delivery screen shows and changes (QtyDeliveredOriginal). Text rows carry
        /// no quantity and are not sent.
        /// </summary>
        public static LogistikService.ReportBackDeliveryRequestItem[] ConvertOrderModelToRequest(List<OrderLineModel> rows)
        {
            if (rows == null)
                return new LogistikService.ReportBackDeliveryRequestItem[] { };

            return rows.Where(x => !string.IsNullOrEmpty(x.ProductNo)).Select(x => new LogistikService.ReportBackDeliveryRequestItem
            {
                RowNo = x.OrderLineNo,
                ArticleNo = x.ProductNo,
                Quantity = Convert.ToDouble(x.QtyDeliveredOriginal ?? 0)
            }).ToArray();
        }

        /// <summary>
        /// The quantity to pick on a picklist row: the row's quantity as the server gives it.
        /// </summary>
        public static double GetCorrectQuantityFromSettings(LogistikService.GetSinglePicklistResponseItem item)
        {
            return item.Quantity;
        }

        public static double GetCorrectQuantityFromSettings(TLogOrderrad item)
        {
            return item.antal;
        }

        /// <summary>
        /// Makes the picked batch, serial and best-before details comparable: a missing value
        /// becomes empty and the best-before date loses its time part, so the same combination
        /// is grouped together.
        /// </summary>
        public static void PopulateFromSettings(List<OrderSubModule> subModules)
        {
            foreach (var item in subModules)
            {
                item.BatchNumber = item.BatchNumber?.Trim() ?? string.Empty;
                item.SerialNumber = item.SerialNumber?.Trim() ?? string.Empty;
                item.BestBefore = item.BestBefore?.Trim() ?? string.Empty;
                if (item.BestBefore.Length > 10 && DateTime.TryParse(item.BestBefore, out var date))
                    item.BestBefore = date.ToString("yyyy-MM-dd");
            }
        }

        /// <summary>
        /// One entry per article, order row, batch, serial and best-before combination, with the
        /// picked quantities of that combination added up.
        /// </summary>
        public static List<OrderSubModule> GetUniqueCombinationsForOrderLine(List<OrderSubModule> subModules)
        {
            return subModules
                .GroupBy(x => new { x.ArtNr, x.Ordernr, x.OrderLineNr, x.BatchNumber, x.SerialNumber, x.BestBefore })
                .Select(g =>
                {
                    var first = g.First();
                    return new OrderSubModule
                    {
                        ArtNr = g.Key.ArtNr,
                        ArtName = first.ArtName,
                        Ordernr = g.Key.Ordernr,
                        OrderLineNr = g.Key.OrderLineNr,
                        BatchNumber = g.Key.BatchNumber,
                        SerialNumber = g.Key.SerialNumber,
                        BestBefore = g.Key.BestBefore,
                        Unit = first.Unit,
                        SSCC = first.SSCC,
                        OriginalBarcode = first.OriginalBarcode,
                        PickedItems = g.Sum(x => x.PickedItems),
                        ArticlesScanned = g.Sum(x => x.ArticlesScanned)
                    };
                }).ToList();
        }

        #endregion

        #region Delivery

        /// <summary>
        /// The address a delivery e-mail goes to by default. The setting is either a
        /// DefaultRecipientModes value (name or number) - CustomerMail gives the customer's
        /// address, Empty none - or a fixed address, which is used as it is.
        /// </summary>
        public static string GetDefaultEmailAddress(string defaultRecipient, string customerEmail)
        {
            if (string.IsNullOrWhiteSpace(defaultRecipient))
                return string.Empty;

            if (Enum.TryParse(defaultRecipient.Trim(), true, out DefaultRecipientModes mode) && Enum.IsDefined(typeof(DefaultRecipientModes), mode))
            {
                if (mode == DefaultRecipientModes.CustomerMail && !string.IsNullOrWhiteSpace(customerEmail))
                    return customerEmail.Trim();
                return string.Empty;
            }

            return defaultRecipient.Trim();
        }

        #endregion

        #region GS1 quantity

        public static decimal? Set_GS1_Quantity_By_Settings(AiCode code, ProductDeliveryModel product)
        {
            return GS1Quantity(code, product?.Unit);
        }

        public static decimal? Set_GS1_Quantity_By_Settings(AiCode code, PurchaseLineModel product)
        {
            return GS1Quantity(code, product?.Unit);
        }

        public static decimal? Set_GS1_Quantity_By_Settings(AiCode code, ProductInfoModel product)
        {
            return GS1Quantity(code, product?.Unit);
        }

        /// <summary>
        /// The quantity a GS1 code stands for, read the way the article's unit is counted: a
        /// weight unit takes the net weight (AI 310n, kilograms), a length unit the length
        /// (AI 311n, metres), a volume unit the net volume (AI 315n, litres), each converted to
        /// the article's unit. Otherwise the count of contained items (AI 37) or the count
        /// (AI 30) is used, and a code with no count is one piece of a piece unit. Null when the
        /// code does not carry the amount the unit needs.
        /// </summary>
        private static decimal? GS1Quantity(AiCode code, string unit)
        {
            if (code == null)
                return null;

            var u = (unit ?? string.Empty).Trim().ToLowerInvariant();

            if (!Defs.combinedUnits.Contains(u))
            {
                if (Defs.weightUnits.Contains(u))
                    return code.NetWeightKg.HasValue ? code.NetWeightKg * WeightFactor(u) : null;
                if (Defs.areaUnits.Contains(u))
                    return code.LengthM.HasValue ? code.LengthM * LengthFactor(u) : null;
                if (Defs.volumeUnits.Contains(u))
                    return code.NetVolumeL.HasValue ? code.NetVolumeL * VolumeFactor(u) : null;
            }

            if (decimal.TryParse(code.ContentQuantity, out var content))
                return content;
            if (decimal.TryParse(code.Quantity, out var count))
                return count;

            if (Defs.peaceUnits.Contains(u) || string.IsNullOrEmpty(u))
                return 1;

            return null;
        }

        private static decimal WeightFactor(string unit)
        {
            switch (unit)
            {
                case "mg": return 1000000m;
                case "g": return 1000m;
                case "hg": return 10m;
                default: return 1m;
            }
        }

        private static decimal LengthFactor(string unit)
        {
            switch (unit)
            {
                case "mm": return 1000m;
                case "cm": return 100m;
                case "km": return 0.001m;
                case "mil": return 0.1m;
                default: return 1m;
            }
        }

        private static decimal VolumeFactor(string unit)
        {
            switch (unit)
            {
                case "dl": return 10m;
                case "cl": return 100m;
                case "ml": return 1000m;
                default: return 1m;
            }
        }

        #endregion
    }
}
