/*
 * Sends article calls to the Logistik web service of the active server row, and for an active
 * Figurator ERP to its product API. Every Logistik call except GetOfflineArticles goes through
 * PostAsync, which adds the access key and current user id, builds the method URL from the server
 * address, posts through the shared ApiClient and throws when the answer's state is not OK.
 * GetArticleFromProductInfoModel maps results from either back end to ProductInfoModel, so callers
 * get one model whichever back end is active.
 */
using Android.Content;
using Dpab.Figurator.Libs.Sdk.Features.Api.Exceptions;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product.Enums;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product.Models;
using Logistik.Common.Clients;
using Logistik.Common.Enums;
using Logistik.Common.Helpers;
using Logistik.Controllers;
using Logistik.Erp.Figurator;
using Logistik.Helpers;
using Logistik.Models;
using LogistikService;

namespace Logistik.Services
{
    /// <summary>
    /// Article calls to the Logistik service of the active server.
    /// </summary>
    public class ArticleService
    {
        private readonly ApiClient _apiClient;

        public ArticleService()
        {
            // The shared ApiClient instance comes from the ServiceLocator.
            _apiClient = ServiceLocator.GetService<ApiClient>();
        }

        public async Task<TSearchArticleResponse> SearchArticle(string searchValue, TLogArtikelsokFalt searchField)
        {
            // The search field enum is sent as its integer value.
            return await PostAsync<TSearchArticleResponse>(LogistikMethods.SearchArticle, new TSearchArticleRequest
            {
                SearchValue = searchValue,
                SearchField = (int)searchField
            });
        }

        /// <summary>
        /// One page of the offline article table, from request.StartFromArticle on.
        /// </summary>
        public async Task<GetOfflineArticlesResponse> GetOfflineArticles(GetOfflineArticlesRequest request)
        {
            // Does the same steps as PostAsync inline: access key and user id first, then post,
            // then the error-state check.
            var activeServerModel = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            request.AccessKey = activeServerModel.AccessKey;
            request.UserId = ApplicationController.GetCurrentUsersId();

            var methodUrl = ServiceHelper.GetMethodUrl(LogistikMethods.GetOfflineArticles, activeServerModel.ServersFullAddress);
            var response = await _apiClient.PostAsync<GetOfflineArticlesResponse>(methodUrl.ToString(), request);
            // A null response has no state and passes the check, so the caller gets null back.
            ThrowOnError(response?.State, response?.ErrorMessage);
            return response;
        }

        /// <summary>
        /// The articles matching the search, as product info for the article screens; on a
        /// Figurator server the products of its API.
        /// </summary>
        public async Task<List<ProductInfoModel>> GetArticleFromProductInfoModel(string searchValue, Context context, TLogArtikelsokFalt searchField)
        {
            // The Figurator check comes first; the Logistik search runs only when Figurator is not
            // active.
            if (ErpHelper.IsFiguratorActive)
            {
                return await GetFiguratorProducts(searchValue, searchField);
            }

            var products = new List<ProductInfoModel>();
            var response = await SearchArticle(searchValue, searchField);
            // No response, or a response without items, gives an empty list rather than null.
            if (response?.Items == null)
            {
                return products;
            }

            foreach (var item in response.Items)
            {
                // Quantities become text through
                // SVCultureInvaraint.ToString_With_Predefinied_Decimals; Stocks holds place and
                // quantity per stock row and stays null when the item has no stocks.
                products.Add(new ProductInfoModel
                {
                    ProdNo = item.ArticleNo,
                    ProdName = item.ArticleName,
                    ExtraDescription = item.ArticleName2,
                    Barcode = item.Barcode,
                    StockPlace = item.StockPlace,
                    Unit = item.UnitCode,
                    Note1 = item.Remark1,
                    Note2 = item.Remark2,
                    MainSupplier = item.MainSupplier,
                    QuantityInStock = SVCultureInvaraint.ToString_With_Predefinied_Decimals(item.QuantityInStock),
                    AvailableInStock = SVCultureInvaraint.ToString_With_Predefinied_Decimals(item.QuantityAvailable),
                    Stocks = item.Stocks?.Select(s => new ProductInfoStock { LocationId = s.StockPlace, StockQuantity = s.Quantity }).ToList()
                });
            }

            return products;
        }

        /// <summary>
        /// Figurator products by number, name or barcode, with unit, standard location and stock
        /// (on hand and available, per location) in the active server row's warehouse. An unknown
        /// number gives no product.
        /// </summary>
        private static async Task<List<ProductInfoModel>> GetFiguratorProducts(string searchValue, TLogArtikelsokFalt searchField)
        {
            List<DpabProduct> found;
            switch (searchField)
            {
                // A name search goes to the Name field, and both barcode kinds go to Barcode. Any
                // other field, including article number, looks up one product by id, and
                // NotFoundException turns into an empty list.
                case TLogArtikelsokFalt.ben:
                    found = await FiguratorController.GetProductsAsync(new ProductListQuery { SearchField = ProductSearchField.Name, Query = searchValue });
                    break;
                case TLogArtikelsokFalt.streckkod:
                case TLogArtikelsokFalt.streckkod_galbemex:
                    found = await FiguratorController.GetProductsAsync(new ProductListQuery { SearchField = ProductSearchField.Barcode, Query = searchValue });
                    break;
                default:
                    try
                    {
                        found = new List<DpabProduct> { await FiguratorController.GetProductsAsync(searchValue) };
                    }
                    catch (NotFoundException)
                    {
                        found = new List<DpabProduct>();
                    }
                    break;
            }

            // Only stock and standard locations in the warehouse of the active Figurator server
            // row are used; anything in other warehouses is ignored.
            var warehouseId = SQLiteController.GetActiveServerByServerType(ServerType.Figurator).WarehouseId;
            return found.Select(p =>
            {
                // Totals and per-location rows both come from this filtered list. Example: rows
                // A=3, A=2 and B=4 give Stocks A=5 and B=4, and QuantityInStock 9; available
                // quantities are summed the same way.
                var stock = p.ProductStock.Where(s => s.WarehouseId == warehouseId).ToList();
                // Decimals come from the stock unit and are used for both totals.
                var decimals = p.NrOfDecimalsFromArticle(TypeOfUnit.Stock);
                return new ProductInfoModel
                {
                    ProdNo = p.Id,
                    ProdName = p.Name,
                    Barcode = p.Barcode,
                    Unit = !string.IsNullOrWhiteSpace(p.StockSetup?.FK_UnitId) ? p.StockSetup.FK_UnitId : p.BaseUnit,
                    StockPlace = p.ProductStandardLocations.FirstOrDefault(l => l.WarehouseId == warehouseId)?.LocationId,
                    QuantityInStock = stock.Sum(s => s.StockQuantity).ToString_With_Predefinied_Decimals(decimals),
                    AvailableInStock = stock.Sum(s => s.Available).ToString_With_Predefinied_Decimals(decimals),
                    Stocks = stock.GroupBy(s => s.LocationId).Select(g => new ProductInfoStock
                    {
                        LocationId = g.Key,
                        WarehouseId = warehouseId,
                        StockQuantity = g.Sum(s => s.StockQuantity),
                        AvailableQuantity = g.Sum(s => s.Available)
                    }).ToList()
                };
            }).ToList();
        }

        /// <summary>
        /// Saves the product's barcode and stock place on the server; true when both were saved.
        /// </summary>
        public async Task<bool> ArticleChange_Barcode_Stock(Context context, ProductInfoModel product)
        {
            // Barcode and stock place are sent as two calls, barcode first, with null values sent
            // as empty strings. If the first call throws, the stock place is never sent.
            var barcodeResponse = await PostAsync<TGenericResponse>(LogistikMethods.SetArticleBarcode, new TSetArticleBarcodeRequest
            {
                ArticleNo = product.ProdNo,
                Barcode = product.Barcode ?? string.Empty
            });
            var stockplaceResponse = await PostAsync<TGenericResponse>(LogistikMethods.SetArticleStockplace, new TSetArticleStockplaceRequest
            {
                ArticleNo = product.ProdNo,
                StockPlace = product.StockPlace ?? string.Empty
            });
            // Error states already throw in PostAsync, so false here means at least one response
            // was null.
            return barcodeResponse != null && stockplaceResponse != null;
        }

        /// <summary>
        /// Posts the request, with the active server's access key and the current user, to the
        /// method of the server's Logistik service; an answer with an error state throws its message.
        /// </summary>
        private async Task<T> PostAsync<T>(LogistikMethods method, TGenericRequest request) where T : TGenericResponse
        {
            var activeServerModel = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            request.AccessKey = activeServerModel.AccessKey;
            request.UserId = ApplicationController.GetCurrentUsersId();

            var methodUrl = ServiceHelper.GetMethodUrl(method, activeServerModel.ServersFullAddress);
            var response = await _apiClient.PostAsync<T>(methodUrl.ToString(), request);
            ThrowOnError(response?.State, response?.ErrorMessage);
            return response;
        }

        private static void ThrowOnError(int? state, string errorMessage)
        {
            // A missing state (no response) is not treated as an error; any state other than OK
            // throws with the server's message.
            if (state.HasValue && state.Value != (int)ResponseOK.OK)
            {
                throw new Exception(errorMessage);
            }
        }
    }
}
