using UnityEngine;

/// <summary>The camera's transparency pass; guardian counts the face points near the top, bottom, right and left frame edges.</summary>
public class AlphaDilateCommandBuffer : MonoBehaviour
{
    public Vector4 guardian;
}
