// Stand-in for UniHumanoid (part of the VRM package): the humanoid description's twist and stretch settings.
namespace UniHumanoid
{
    public partial class AvatarDescription : UnityEngine.ScriptableObject
    {
        public float armStretch = 0.05f;
        public float legStretch = 0.05f;
        public float upperArmTwist = 0.5f;
        public float lowerArmTwist = 0.5f;
        public float upperLegTwist = 0.5f;
        public float lowerLegTwist = 0.5f;
        public float feetSpacing;
        public bool hasTranslationDoF;
    }
}
