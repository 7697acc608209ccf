/*
 * BaseView that exposes its label as a Message for scripts to set.
 */
namespace VRoidSDK.Examples.Core.View.Parts
{
    public class LabelCodeField : BaseView
    {
        public Message Label;
    }
}
