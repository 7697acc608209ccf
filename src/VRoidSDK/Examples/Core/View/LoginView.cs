/*
 * Holds Inspector-assigned references for the login screen's fields, buttons and failure messages,
 * and adds no behavior beyond BaseView.
 */
using VRoidSDK.Examples.Core.View.Parts;

namespace VRoidSDK.Examples.Core.View
{
    public class LoginView : BaseView
    {
        public LabelCodeField codeField;
        public IconText accountInfo;
        public Button loginButton;
        public Button logoutButton;
        public Button loginConnectButton;

        public Message connectionFailureMessageText;
        public Message loginFailureMessageText;

    }
}
