/*
 * Holds the settings for one joint point and has no behaviour of its own. _RefChildPoint,
 * _IsFixed, _Depth and _Index are filled in by setup, while mass and bone axis are set by the
 * user. Only one such component may be on a GameObject.
 */
using UnityEngine;

/// <summary>
/// SPCR JointDynamics構成オブジェクト
/// </summary>
/// <remarks>ボーン内限定で動作するVRM規格ボーン物理処理プログラム</remarks>
[DisallowMultipleComponent]
public class SPCRJointDynamicsPoint : MonoBehaviour
{
    [Header("=== 物理自動設定項目 ===")] // ～ Generated ～
    public SPCRJointDynamicsPoint _RefChildPoint; // この値はJointDynamics.Setupで取得されます
    public bool _IsFixed;         // この値はJointDynamics.Setupで取得されます
    [HideInInspector]
    public float _Depth;         // この値はJointDynamics.Setupで取得されます
    [HideInInspector]
    public int _Index;           // この値はJointDynamics.Setupで取得されます
    
    [Header("=== 物理設定項目 ===")] // ～ User Settings ～
    public float _Mass = 1.0f;
    [HideInInspector]
    public Vector3 _BoneAxis = new Vector3(-1, 0, 0); // もしもボーンの間が-局所座標Ｘなら(-1, 0, 0)、もしもV局所座標Ｙなら(0, 1, 0)
}
