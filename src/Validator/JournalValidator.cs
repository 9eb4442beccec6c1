/*
 * Checks stock journal data and throws ValidationFailedException with a localized message at the
 * first missing value. Each overload tests fields in a fixed order: warehouse, then location, then
 * unit. The exception therefore names the earliest gap. A value that is null, empty or only
 * whitespace counts as missing, and passing is signalled only by the absence of an exception.
 */
using Android.App;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductAdjustmentJournals.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductStockTakeJournals.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductTransferJournals.Models;
using Logistik.Erp.Figurator;
using Logistik.Erp.Figurator.Exceptions;
using System.Linq;

namespace Logistik.Validator;

public static class JournalValidator
{
    /// <summary>
    /// Scans the whole Lines list once per field. If one line lacks a location and another lacks a
    /// warehouse, the warehouse message wins. An empty Lines list passes.
    /// </summary>
    public static void ValidateAndThrow(ProductAdjustmentJournal productAdjustmentJournal)
    {
        if (productAdjustmentJournal.Lines.Any(x => string.IsNullOrWhiteSpace(x.WarehouseId)))
        {
            throw new ValidationFailedException(Application.Context.Resources.GetString(Resource.String.validation_warehouse));
        }

        if (productAdjustmentJournal.Lines.Any(x => string.IsNullOrWhiteSpace(x.LocationId)))
        {
            throw new ValidationFailedException(Application.Context.Resources.GetString(Resource.String.validation_location));
        }

        // OrderLine is dereferenced directly, so each line needs an OrderLine set, or a
        // NullReferenceException is thrown instead of the validation message.
        if (productAdjustmentJournal.Lines.Any(x => string.IsNullOrWhiteSpace(x.OrderLine.FK_UnitId)))
        {
            throw new ValidationFailedException(Application.Context.Resources.GetString(Resource.String.validation_unit));
        }
    }

    /// <summary>
    /// Source and target warehouse share one message, as do source and target location, so the
    /// message does not say which side is empty.
    /// </summary>
    public static void ValidateAndThrow(ProductTransferJournalLine productTransferJournalLine)
    {
        if (string.IsNullOrWhiteSpace(productTransferJournalLine.WarehouseId))
        {
            throw new ValidationFailedException(Application.Context.Resources.GetString(Resource.String.validation_warehouse));
        }

        if (string.IsNullOrWhiteSpace(productTransferJournalLine.ToWarehouseId))
        {
            throw new ValidationFailedException(Application.Context.Resources.GetString(Resource.String.validation_warehouse));
        }

        if (string.IsNullOrWhiteSpace(productTransferJournalLine.LocationId))
        {
            throw new ValidationFailedException(Application.Context.Resources.GetString(Resource.String.validation_location));
        }

        if (string.IsNullOrWhiteSpace(productTransferJournalLine.ToLocationId))
        {
            throw new ValidationFailedException(Application.Context.Resources.GetString(Resource.String.validation_location));
        }

        if (string.IsNullOrWhiteSpace(productTransferJournalLine.OrderLine.FK_UnitId))
        {
            throw new ValidationFailedException(Application.Context.Resources.GetString(Resource.String.validation_unit));
        }

        if (string.IsNullOrWhiteSpace(productTransferJournalLine.OrderLine.FK_UnitId))
        {
            throw new ValidationFailedException(Application.Context.Resources.GetString(Resource.String.validation_unit));
        }
    }

    /// <summary>
    /// Applies the same three checks as the adjustment journal, but to a single stock-take line.
    /// </summary>
    public static void ValidateAndThrow(ProductStockTakeJournalLine productStockTakeJournalLine)
    {
        if (string.IsNullOrWhiteSpace(productStockTakeJournalLine.WarehouseId))
        {
            throw new ValidationFailedException(Application.Context.Resources.GetString(Resource.String.validation_warehouse));
        }

        if (string.IsNullOrWhiteSpace(productStockTakeJournalLine.LocationId))
        {
            throw new ValidationFailedException(Application.Context.Resources.GetString(Resource.String.validation_location));
        }

        if (string.IsNullOrWhiteSpace(productStockTakeJournalLine.OrderLine.FK_UnitId))
        {
            throw new ValidationFailedException(Application.Context.Resources.GetString(Resource.String.validation_unit));
        }
    }
}
