// Stand-in for the engine's pointer event camera: the camera through which a press on a scene object was seen (none for screen UI).
namespace UnityEngine.EventSystems
{
    public partial class PointerEventData
    {
        public Camera pressEventCamera { get; set; }
    }
}
