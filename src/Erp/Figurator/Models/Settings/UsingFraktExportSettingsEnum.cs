/*
 * Yes/no setting in which Yes is 0, so an unset value reads as Yes.
 */
namespace Logistik.Erp.Figurator.Models.Settings
{
    public enum UsingFraktExportSettingsEnum
    {
        Yes,
        No
    }
}
