// Shared models of the Figurator API: authentication, paging, cache, change tracking, company,
// warehouse, work orders, units.
using System;
using System.Collections.Generic;

namespace Dpab.Figurator.Libs.Shared.Features.Api.Authentication.Models
{
    /// <summary>
    /// Carries the password as a plain string property, so anything that serializes or logs this
    /// object sees it in full.
    /// </summary>
    public class AuthenticationRequest
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string CompanyId { get; set; }
    }

    public class AuthenticationResponse
    {
        public string Token { get; set; }
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Api.Pagination.Models
{
    /// <summary>One page of a list; Meta tells how many items the whole list has.</summary>
    public class PaginatedResponse<T>
    {
        /// <summary>
        /// Data starts as an empty list, so a response created with new can be enumerated without a
        /// null check. Data.Count is the size of this page, while Meta.TotalCount counts the whole
        /// list: for example, a page of 20 items out of 45 has Data.Count 20 and TotalCount 45.
        /// </summary>
        public List<T> Data { get; set; } = new List<T>();
        public PaginationMeta Meta { get; set; } = new PaginationMeta();
    }

    public class PaginationMeta
    {
        /// <summary>
        /// The number of pages follows from this value: 45 items at a page size of 20 need 3 pages.
        /// </summary>
        public int TotalCount { get; set; }
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Cache.Models
{
    /// <summary>Answer to a lock request on a journal or an order.</summary>
    public class EntityLockStatus
    {
        /// <summary>
        /// Both flags default to false, so a status that was never filled reads as a failed attempt
        /// that is not held by the caller.
        /// </summary>
        public bool LockAttemptSuccessful { get; set; }
        public bool IsLockedByMe { get; set; }
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Common.Models
{
    public class ChangeTracking
    {
        public string CreatedBy { get; set; }
        /// <summary>
        /// An unset DateTime stays at DateTime.MinValue; there is no null for "not set".
        /// </summary>
        public DateTime CreatedDate { get; set; }
        public string ChangedBy { get; set; }
        public DateTime ChangedDate { get; set; }
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Company.Models
{
    public class DpabErpCompany
    {
        public string NameId { get; set; }
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Warehouse.Models
{
    public class Warehouse
    {
        public string WarehouseId { get; set; }
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.WorkOrders.Models
{
    public class DpabPickableWorkOrders
    {
        public string WorkOrderId { get; set; }
    }

    public class DpabPickableWorkOrdersQuery
    {
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Unit.Models
{
    public class DpabUnit
    {
        public string UnitId { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Nullable, so a unit whose decimals were not given (null) stays distinct from one with 0
        /// decimals.
        /// </summary>
        public int? NumberOfDecimals { get; set; }
    }

    public class DpabUnitQuery
    {
    }
}
