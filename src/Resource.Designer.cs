using _Microsoft.Android.Resource.Designer;

namespace Logistik {
    public class Resource : ResourceConstant {
        public Resource() {
        }
    }
}
