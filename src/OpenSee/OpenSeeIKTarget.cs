using UnityEngine;

namespace OpenSee
{
    /// <summary>
    /// Sets its transform each frame from the newest head pose of a face, relative to a calibrated centre.
    /// </summary>
    public class OpenSeeIKTarget : MonoBehaviour
    {
        public OpenSee openSee;
        public int faceId = 0;
        /// <summary>0 follows at once, towards 1 the target eases ever more slowly.</summary>
        public float smooth = 0.5f;
        public float translationScale = 1f;
        /// <summary>With driftBack, the share of the way the centre moves towards the current pose each second.</summary>
        public float driftFactor = 0.3f;
        public bool driftBack = false;
        public bool calibrate = false;
        public bool mirrorMotion = false;
        public Transform externalTarget;

        Quaternion centreRotation = Quaternion.identity;
        Vector3 centrePosition = Vector3.zero;
        bool calibrated = false;

        void Update()
        {
            if (externalTarget != null)
            {
                transform.localRotation = externalTarget.localRotation;
                transform.localPosition = externalTarget.localPosition;
                return;
            }
            var data = openSee != null ? openSee.GetOpenSeeData(faceId) : null;
            if (data == null)
                return;
            if (calibrate || !calibrated)
            {
                centreRotation = data.rotation;
                centrePosition = data.translation;
                calibrated = true;
                calibrate = false;
            }
            if (driftBack)
            {
                float t = Mathf.Clamp01(driftFactor * Time.deltaTime);
                centreRotation = Quaternion.Slerp(centreRotation, data.rotation, t);
                centrePosition = Vector3.Lerp(centrePosition, data.translation, t);
            }
            Quaternion rotation = Quaternion.Inverse(centreRotation) * data.rotation;
            Vector3 position = (data.translation - centrePosition) * translationScale;
            if (mirrorMotion)
            {
                rotation = new Quaternion(rotation.x, -rotation.y, -rotation.z, rotation.w);
                position.x = -position.x;
            }
            float follow = 1f - Mathf.Clamp(smooth, 0f, 0.99f);
            transform.localRotation = Quaternion.Slerp(transform.localRotation, rotation, follow);
            transform.localPosition = Vector3.Lerp(transform.localPosition, position, follow);
        }
    }
}
