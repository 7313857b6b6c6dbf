#pragma warning disable 1591

namespace MineVik.MineVik.Droid {
    public partial class Resource {
        static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
    }
}
#pragma warning restore 1591
