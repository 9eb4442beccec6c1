/*
 * Reports a manual goods receipt for one product to the active Logistik server. Report copies the
 * product fields, the current user id and the server access key into a
 * CreateManualDeliveryInRequest and posts it. The server's response is returned unchanged.
 */
using System;
using System.Threading.Tasks;
using Logistik.Common.Clients;
using Logistik.Controllers;
using Logistik.Helpers;
using Logistik.Models;
using LogistikService;

namespace Logistik.Feature.DeliverIn;

public class DeliveryInService
{
    private readonly ApiClient _apiClient;

    public DeliveryInService()
    {
        _apiClient = ServiceLocator.GetService<ApiClient>();
    }


    public async Task<CreateManualDeliveryInResponse> Report(ProductDeliveryModel productToReport)
    {
        // Unlike UpdateService, the active server here comes from SQLiteController. Its access key
        // is sent with the request.
        var activeServerModel = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
        var m = new CreateManualDeliveryInRequest
        {
            UserId = ApplicationController.GetCurrentUsersId(),
            AccessKey = activeServerModel.AccessKey,
            ArticleNo = productToReport.ProdNo,
            Quantity = productToReport.Quantity,
            Comment = productToReport.Comment ?? string.Empty,
            Price = productToReport.Price,
            Cargo = productToReport.ShippingPrice,
            Account = productToReport.Account,
            Project = productToReport.Project,
            ProfitCentre = productToReport.Resenh,
            BatchNo = productToReport.BatchNr,
            SerialNo = productToReport.SerialNr,
            BestBefore = productToReport.BestBefore
        };
        // The date is sent only when DateDelivery is not blank. Convert.ToDateTime uses the
        // current culture and throws FormatException on text it cannot parse, so nothing is posted
        // in that case.
        if (!string.IsNullOrWhiteSpace(productToReport.DateDelivery)) m.Date = Convert.ToDateTime(productToReport.DateDelivery);

        var methodUrl = ServiceHelper.GetMethodUrl(LogistikMethods.CreateManualDeliveryIn, activeServerModel.ServersFullAddress);
        return await _apiClient.PostAsync<CreateManualDeliveryInResponse>(methodUrl.ToString(), m);
    }
}
