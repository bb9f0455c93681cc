// Stand-in for Unity UI Extensions' FlowLayoutGroup: holds its layout settings; layout is not rebuilt.
namespace UnityEngine.UI.Extensions
{
    public class FlowLayoutGroup : LayoutGroup
    {
        public bool rightToLeft;
    }
}
