/*
 * Top-level view that holds the API error message and the login screen.
 */
using VRoidSDK.Examples.Core.View.Parts;

namespace VRoidSDK.Examples.Core.View
{
    public class RootView : BaseView
    {
        public Message ApiErrorMessage;

        public LoginView loginView;
    }
}
