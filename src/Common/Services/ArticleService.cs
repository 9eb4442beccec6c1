using Android.Content;
using Logistik.Common.Clients;
using Logistik.Controllers;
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
            _apiClient = ServiceLocator.GetService<ApiClient>();
        }

        public async Task<SearchArticleResponse> SearchArticle(string searchValue, TLogArtikelsokFalt searchField)
        {
            var activeServerModel = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            var m = new SearchArticleRequest
            {
                AccessKey = activeServerModel.AccessKey,
                UserId = ApplicationController.GetCurrentUsersId(),
                SearchValue = searchValue,
                SearchField = (int)searchField
            };

            var methodUrl = ServiceHelper.GetMethodUrl(LogistikMethods.SearchArticle, activeServerModel.ServersFullAddress);
            var response = await _apiClient.PostAsync<SearchArticleResponse>(methodUrl.ToString(), m);
            ThrowOnError(response?.State, response?.ErrorMessage);
            return response;
        }

        /// <summary>
        /// One page of the offline article table, from request.StartFromArticle on.
        /// </summary>
        public async Task<GetOfflineArticlesResponse> GetOfflineArticles(GetOfflineArticlesRequest request)
        {
            var activeServerModel = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            request.AccessKey = activeServerModel.AccessKey;
            request.UserId = ApplicationController.GetCurrentUsersId();

            var methodUrl = ServiceHelper.GetMethodUrl(LogistikMethods.GetOfflineArticles, activeServerModel.ServersFullAddress);
            var response = await _apiClient.PostAsync<GetOfflineArticlesResponse>(methodUrl.ToString(), request);
            ThrowOnError(response?.State, response?.ErrorMessage);
            return response;
        }

        /// <summary>
        /// The articles matching the search, as product info for the article screens.
        /// </summary>
        public async Task<List<ProductInfoModel>> GetArticleFromProductInfoModel(string searchValue, Context context, TLogArtikelsokFalt searchField)
        {
            var products = new List<ProductInfoModel>();
            var response = await SearchArticle(searchValue, searchField);
            if (response?.Items == null)
            {
                return products;
            }

            foreach (var item in response.Items)
            {
                products.Add(new ProductInfoModel
                {
                    ProdNo = item.ArticleNo,
                    ProdName = item.ArticleName,
                    Barcode = item.Barcode,
                    StockPlace = item.StockPlace,
                    Unit = item.UnitCode
                });
            }

            return products;
        }

        /// <summary>
        /// Saves the product's barcode and stock place on the server; true when both were saved.
        /// </summary>
        public async Task<bool> ArticleChange_Barcode_Stock(Context context, ProductInfoModel product)
        {
            var activeServerModel = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);

            var barcodeRequest = new SetArticleBarcodeRequest
            {
                AccessKey = activeServerModel.AccessKey,
                UserId = ApplicationController.GetCurrentUsersId(),
                ArticleNo = product.ProdNo,
                Barcode = product.Barcode ?? string.Empty
            };
            var barcodeUrl = ServiceHelper.GetMethodUrl(LogistikMethods.SetArticleBarcode, activeServerModel.ServersFullAddress);
            var barcodeResponse = await _apiClient.PostAsync<SetArticleBarcodeResponse>(barcodeUrl.ToString(), barcodeRequest);
            ThrowOnError(barcodeResponse?.State, barcodeResponse?.ErrorMessage);

            var stockplaceRequest = new SetArticleStockplaceRequest
            {
                AccessKey = activeServerModel.AccessKey,
                UserId = ApplicationController.GetCurrentUsersId(),
                ArticleNo = product.ProdNo,
                StockPlace = product.StockPlace ?? string.Empty
            };
            var stockplaceUrl = ServiceHelper.GetMethodUrl(LogistikMethods.SetArticleStockplace, activeServerModel.ServersFullAddress);
            var stockplaceResponse = await _apiClient.PostAsync<SetArticleStockplaceResponse>(stockplaceUrl.ToString(), stockplaceRequest);
            ThrowOnError(stockplaceResponse?.State, stockplaceResponse?.ErrorMessage);

            return barcodeResponse != null && stockplaceResponse != null;
        }

        private static void ThrowOnError(int? state, string errorMessage)
        {
            if (state.HasValue && state.Value != (int)ResponseOK.OK)
            {
                throw new Exception(errorMessage);
            }
        }
    }
}
