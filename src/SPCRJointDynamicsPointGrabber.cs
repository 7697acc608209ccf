/*
 * Describes a spherical grab zone around its own transform with a radius and a force. It exposes
 * these through read-only properties and draws the sphere as a green wire gizmo in the editor.
 */
using UnityEngine;

/// <summary>
/// SPCR JointDynamics委譲引力オブジェクト
/// </summary>
/// <remarks>ボーンへ影響し手の引力を表現するギミック処理プログラム</remarks>
public class SPCRJointDynamicsPointGrabber : MonoBehaviour
{
    [SerializeField] private bool _IsEnabled = true;
    [SerializeField, Range(0, 5)] private float _Radius = 0.05f;
    [SerializeField, Range(0, 1)] private float _Force = 0.5f;
    
    /// <summary>
    /// Set in Awake, so it is null until Awake has run.
    /// </summary>
    public Transform RefTransform { get; private set; }
    /// <summary>
    /// True only when both the component and the serialized _IsEnabled flag are on.
    /// </summary>
    public bool IsEnabled => enabled && _IsEnabled;
    public float Radius => _Radius;
    public float Force => _Force;
    
    void Awake()
    {
        RefTransform = transform;
    }
    
    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, _Radius);
    }
}
