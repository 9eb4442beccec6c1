/*
 * Reads licensed features from the license service and maps each feature enum value to its feature
 * key string. GetLicences turns any service error into a logged message and a null result.
 */
using Logistik.Controllers;
using Logistik.Feature.License;
using LogistikService;
using System;
using System.Threading.Tasks;

namespace Logistik.Helpers
{
    public class LicenceHelper
    {
        public async Task<GetLicenseFeaturesResponse> GetLicences()
        {
            try
            {
                // The service is resolved through ServiceLocator on every call. Callers must
                // handle null, which is returned after any exception is logged.
                var licenseService = ServiceLocator.GetService<LicenseService>();
                return await licenseService.Features();
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("GetLicences", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Each of the eight members has its own key below, through GetPropertyNameFor.
        /// </summary>
        public enum LicenceFeature
        {
            Orderplock,
            OrderLeverans,
            Inventering,
            Inleverans,
            ManuellUt,
            ManuellIn,
            Bestallning,
            InleveransMixed
        }

        /// <summary>
        /// Feature key strings, one for each LicenceFeature member.
        /// </summary>
        private static readonly string FeatureBest = "FEATURE_BEST";
        private static readonly string FeatureInleverans = "FEATURE_INLEVERANS";
        private static readonly string FeatureInleveransMixed = "FEATURE_INLEVERANS_MIXED";
        private static readonly string FeatureInventering = "FEATURE_INVENTERING";
        private static readonly string FeatureManuellIn = "FEATURE_MANUELLINLEVERANS";
        private static readonly string FeatureManuellUt = "FEATURE_MANUELLUTLEVERANS";
        private static readonly string FeatureOrderLeverans = "FEATURE_ORDERLEVERANS";
        private static readonly string FeatureOrderPlock = "FEATURE_ORDERPLOCKNING";
       

        private static string GetPropertyNameFor(LicenceFeature feature)
        {
            // Every declared member has a case. The default branch is reached only by enum values
            // cast from numbers outside the declared set, and it throws.
            switch (feature)
            {
                case LicenceFeature.Bestallning:
                    return FeatureBest;
                case LicenceFeature.Inleverans:
                    return FeatureInleverans;
                case LicenceFeature.InleveransMixed:
                    return FeatureInleveransMixed;
                case LicenceFeature.Inventering:
                    return FeatureInventering;
                case LicenceFeature.ManuellIn:
                    return FeatureManuellIn;
                case LicenceFeature.ManuellUt:
                    return FeatureManuellUt;
                case LicenceFeature.OrderLeverans:
                    return FeatureOrderLeverans;
                case LicenceFeature.Orderplock:
                    return FeatureOrderPlock;
                default:
                    throw new Exception("Feature not implemented:");
            }
        }
    }
}
