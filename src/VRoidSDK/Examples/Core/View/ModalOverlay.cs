/*
 * Empty BaseView subclass, so the overlay gets only activation and the child helpers.
 */
using UnityEngine;

namespace VRoidSDK.Examples.Core.View
{
    public class ModalOverlay : BaseView
    {
    }
}
