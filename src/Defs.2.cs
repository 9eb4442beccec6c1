using System;

namespace Logistik
{
    /// <summary>
    /// None of these enums sets explicit values, so each member's number is its position from 0;
    /// here NONE is 7. Inserting or reordering members shifts every later value.
    /// </summary>
    public enum BCType
    {
        ARTICLENO,
        GS1,
        EAN13,
        EAN8,
        EAN_WEIGHT,
        EAN_PRICE,
        CODE39,
        NONE
    }

    public enum DataType
    {
        BATCHNR,
        SERIALNR,
        BESTBEFORE,
        QUANTITY,
        SSCC
    }

    public enum OrderListReturnMode
    {
        ToTopOfList,
        ToLastPickedLine,
        None
    }

    /// <summary>
    /// Disabled is 0, so an unset ScanSound means no sound.
    /// </summary>
    public enum ScanSound
    {
        Disabled,
        Start,
        Complete,
        Failed
    }

    public enum ScannerLib
    {
        Unknown,
        Honeywell
    }

    public enum Symbology
    {
        Unknown,
        EAN8,
        EAN13,
        GS1128,
        Cod39,
        QRCode
    }

    /// <summary>
    /// Matchar TAterrapportMode
    /// </summary>
    public enum TAterrapportMode
    {
        /// <summary>
        /// The "Matchar" types rely on member order for their numbers: Add 0, Edit 1, Delete 2.
        /// Keep order and count aligned with the type they match.
        /// </summary>
        Add,
        Edit,
        Delete
    }

    /// <summary>
    /// Matchar TDeliveryBackOrderModes
    /// </summary>
    public enum TDeliveryBackOrderModes
    {
        AlwaysBackOrder,
        NoBackOrder,
        Ask
    }

    /// <summary>
    /// Matchar TDisplayOrderedAmountModes
    /// </summary>
    public enum TDisplayOrderedAmountModes
    {
        Never,
        Always
    }

    /// <summary>
    /// Matchar TGenericFeatureMode
    /// </summary>
    public enum TGenericFeatureMode
    {
        Disabled,
        Enabled
    }

    /// <summary>
    /// Matchar TLogArtikelsokFalt
    /// </summary>
    public enum TLogArtikelsokFalt
    {
        /// <summary>
        /// The trailing comma after the last member is legal and adds no value.
        /// </summary>
        artnr_fuzzy,
        ben,
        streckkod,
        artnr_exakt,
        artnr_galbemex,
        streckkod_galbemex,
    }

    public enum TLevSokFalt
    {
        levnr,
        levnamn
    }

    /// <summary>
    /// Matchar TOrderDetailQtyModes
    /// </summary>
    public enum TOrderDetailQtyModes
    {
        /// <summary>
        /// DelQtyFromOrder is 0, so it is the default for an unset field.
        /// </summary>
        DelQtyFromOrder,
        DelQtyFromBarcode,
        LeaveEmpty,
        DelQtyFixedValue,
        DelQtyFromOrdered
    }

    /// <summary>
    /// Matchar TOrderDetailQuantityMode
    /// </summary>
    public enum TOrderDetailQuantityMode
    {
        Quantity,
        Adding
    }

    /// <summary>
    /// Matchar TOrderDisplayKolliDialogModes
    /// </summary>
    public enum TOrderDisplayKolliDialogModes
    {
        Never,
        SingleAfterRows,
        ManyDuringPick,
        ManyAfterAllRows
    }

    /// <summary>
    /// Matchar TOrderDisplayShipDateModes
    /// </summary>
    public enum TOrderDisplayShipDateModes
    {
        Never,
        Always
    }

    /// <summary>
    /// Matchar TOrderPackagesPickMethod
    /// </summary>
    public enum TOrderPackagesPickMethod
    {
        /// <summary>
        /// Undefined is 0, so an unset value reads as Undefined rather than NoPackages.
        /// </summary>
        Undefined,
        /// <summary>
        ///  Ej plockning på koll
        /// </summary>
        NoPackages,
        /// <summary>
        /// Plocknlista med kollihuvud
        /// </summary>
        ShowHeadOnly,
        /// <summary>
        /// Plocknlista med koll
        /// </summary>
        ShowRowsOnly,
        /// <summary>
        /// Plocknlista med huvud och rader
        /// </summary>
        DetailedRowPickMode
    }

    /// <summary>
    /// Matchar TOrderTextRowsMethod
    /// </summary>
    public enum TOrderTextRowsMethod
    {
        None,
        All,
        Grouped
    }

    /// <summary>
    /// Matchar TPicklistOrderModes
    /// </summary>
    public enum TPicklistOrderModes
    {
        Single,
        Multiple
    }

    /// <summary>
    /// Matchar TPrintMode
    /// </summary>
    public enum TPrintMode
    {
        /// <summary>
        /// Ask is 0, so an unset print mode means asking.
        /// </summary>
        Ask,
        Never,
        Always
    }

    /// <summary>
    /// Matchar TSearchOrderForPick
    /// </summary>
    public enum TSearchOrderForPick
    {
        /// <summary>
        /// Values run from All = 0 to ArticleNumber = 6.
        /// </summary>
        All,
        Dispatcher,
        Orderno,
        CustomerNo,
        CustomerName,
        OrderNoPartial,
        ArticleNumber
    }

    /// <summary>
    /// Matchar TShowChangeDispatcherModes
    /// </summary>
    public enum TShowChangeDispatcherModes
    {
        Never,
        Always
    }

    /// <summary>
    /// Matchar TShowChangeWayOfDeliveryModes
    /// </summary>
    public enum TShowChangeWayOfDeliveryModes
    {
        Never,
        Always
    }

    /// <summary>
    /// Matchar TCreateBestMode
    /// </summary>
    public enum TCreateBestMode
    {
        ByMainSupplier,
        BySupplier,
        BySupplierPerItem
    }

    /// <summary>
    /// Matchar TAiMappableFields
    /// </summary>
    public enum TAiMappableFields
    {
        none,
        unit,
        anm1,
        anm2
    }

    /// <summary>
    /// Matchar TAiCodeField
    /// </summary>
    public enum TAiCodeField
    {
        none,
        one,
        quantity,
        weight,
        volume,
        length
    }

    public enum TGetBookingsSearchFields
    {
        BookingNo,
        SupplierNo,
        SupplierName,
        SupplierOrderNo
    }

    public enum TManualDeliveryInPriceMode
    {
        UseTotal,
        UseInPriceOnly
    }

    /// <summary>
    /// Matchar ScannerBarcodeType
    /// </summary>
    public enum TScannerBarcodeType
    {
        AiCode,
        EanCode,
        Delimited
    }

    /// <summary>
    /// Matchar enum OrderDetailOnGenericBarcode
    /// </summary>
    public enum TOrderDetailOnGenericBarcode
    {
        /// <summary>
        /// Fail is 0, the default for an unset value.
        /// </summary>
        Fail,
        Batchnr,
        Serial,
        DueDate,
        Increment
    }

    public enum TOrderBackOrderMode
    {
        AlwaysValue,
        AlwaysZero
    }

    /// <summary>
    /// Matchar enum TArtikelRadTyp
    /// </summary>
    public enum TArtikelRadTyp
    {
        /// <summary>
        /// Undefined is 0; PackageHead is 1 and PackageRow is 2.
        /// </summary>
        Undefined,
        PackageHead,
        PackageRow
    }
}
