/*
 * Declares an Android activity whose OnCreate only calls the base method and sets no content view.
 */
using Android.App;
using Android.OS;

namespace Logistik
{
    [Activity(Label = "DeliverySignatureRow_Layout")]
    public class DeliverySignatureRow_Layout : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
    }
}
