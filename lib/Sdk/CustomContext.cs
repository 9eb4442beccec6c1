// The SDK's shared context: settings by key (BaseUrl, Username, Password, CompanyId) and the
// providers it hands out.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Dpab.Figurator.Libs.Sdk.Features.Api;
using Dpab.Figurator.Libs.Shared.Features.Api.Authentication.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Application.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Cache.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Journal.Purchase.Interface;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductAdjustmentJournals.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductCauses.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductStockTakeJournals.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductTransferJournals.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Warehouse.Interface;
using Dpab.Figurator.Libs.Shared.Features.Printing.Interface;
using Dpab.Figurator.Libs.Shared.Features.Sales.OrderShippingInfo.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Sales.SalesOrder.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Shipping.Interface;
using Dpab.Figurator.Libs.Shared.Features.Supplier.Interface;
using Dpab.Figurator.Libs.Shared.Features.Unit.Interface;
using Dpab.Figurator.Libs.Shared.Features.WorkOrders.Interface;

namespace Dpab.Figurator.Libs.Sdk.Features.Application.Context
{
    /// <summary>
    /// Process-wide context. Values are read when a call is made, so a BaseUrl or user set after a
    /// provider was resolved is still used by it. Each provider is created once and shared.
    /// </summary>
    public static class CustomContext
    {
        /// <summary>
        /// Settings are looked up by exact, case-sensitive key. The concurrent dictionary lets any
        /// thread set or read them while calls are running.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> Values = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// Holds one instance per requested interface type, created on the first Resolve and kept
        /// for the life of the process.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, object> Instances = new ConcurrentDictionary<Type, object>();

        /// <summary>
        /// A plain Dictionary, filled once by the static initializer and only read afterwards. A
        /// provider can be resolved only if its interface is listed here.
        /// </summary>
        private static readonly Dictionary<Type, Func<object>> Factories = new Dictionary<Type, Func<object>>
        {
            { typeof(ICacheProvider), () => new MemoryCacheProvider() },
            { typeof(IAuthenticationProvider), () => new AuthenticationProvider() },
            { typeof(IApplicationProvider), () => new ApplicationProvider() },
            { typeof(IWarehouseProvider), () => new WarehouseProvider() },
            { typeof(IWorkOrderProvider), () => new WorkOrderProvider() },
            { typeof(IUnitProvider), () => new UnitProvider() },
            { typeof(IShippingProvider), () => new ShippingProvider() },
            { typeof(ISupplierProvider), () => new SupplierProvider() },
            { typeof(IPrintProvider), () => new PrintProvider() },
            { typeof(IOrderShippingInfoProvider), () => new OrderShippingInfoProvider() },
            { typeof(ISalesOrderProvider), () => new SalesOrderProvider() },
            { typeof(ISalesOrderLineProvider), () => new SalesOrderLineProvider() },
            { typeof(IPurchaseOrderProvider), () => new PurchaseOrderProvider() },
            { typeof(IPurchaseOrderLineProvider), () => new PurchaseOrderLineProvider() },
            { typeof(IProductProvider), () => new ProductProvider() },
            { typeof(IProductBatchProvider), () => new ProductBatchProvider() },
            { typeof(IProductSerialProvider), () => new ProductSerialProvider() },
            { typeof(IProductCauseProvider), () => new ProductCauseProvider() },
            { typeof(IProductAdjustmentJournalProvider), () => new ProductAdjustmentJournalProvider() },
            { typeof(IProductStockTakeJournalProvider), () => new ProductStockTakeJournalProvider() },
            { typeof(IProductStockTakeJournalLineProvider), () => new ProductStockTakeJournalLineProvider() },
            { typeof(IProductTransferJournalProvider), () => new ProductTransferJournalProvider() },
            { typeof(IProductTransferJournalLineProvider), () => new ProductTransferJournalLineProvider() },
        };

        public static void Set(string key, object value)
        {
            // Overwrites any earlier value. Storing null makes Get return default(T) from then on.
            Values[key] = value;
        }

        /// <summary>The value stored under the key, or default(T) when there is none.</summary>
        public static T Get<T>(string key)
        {
            // The stored value must be of type T. For example, a Uri stored under "BaseUrl" reads
            // as null through Get<string>, and BuildUrl then reports BaseUrl as not set.
            return Values.TryGetValue(key, out var value) && value is T typed ? typed : default;
        }

        public static T Resolve<T>()
        {
            // Lookup uses the exact type argument, so Resolve<MemoryCacheProvider>() throws.
            // Callers must ask for the interface.
            if (!Factories.TryGetValue(typeof(T), out var factory))
            {
                throw new InvalidOperationException($"No provider is registered for {typeof(T).FullName}.");
            }

            // Under a race, GetOrAdd may run the factory more than once, but only one instance is
            // stored and every caller receives that one.
            return (T)Instances.GetOrAdd(typeof(T), _ => factory());
        }
    }
}
