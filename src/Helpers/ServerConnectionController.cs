/*
 * Service prefixes whose Description text equals each member name, and a two-valued flag.
 */
using System.ComponentModel;
using Android.Content;
using Logistik.Controllers;
namespace Logistik.Helpers
{
    public enum ServerStaticPrefix
    {
        [Description("OO4Svc")]
        OO4Svc,

        [Description("Logistik")]
        Logistik,

        [Description("LogistikRO")]
        LogistikRO,

        [Description("AuthService")]
        AuthService,

        [Description("PrintService")]
        PrintService,

        [Description("FraktExport")]
        FraktExport,

        [Description("MainService")]
        MainService
    }

    /// <summary>
    /// Nej is 0 and Ja is 1, so an unset value reads as Nej.
    /// </summary>
    public enum IsValueEnabled
    {
        Nej,
        Ja
    }
}
