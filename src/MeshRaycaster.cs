/*
 * Finds which avatar renderer, and which vertex of it, lies under the mouse by rendering a single
 * pixel. RaycastMesh tags each renderer with an ID, aims rayCamera along the main camera's mouse
 * ray, renders with detectShader into a 1x1 float target and reads the result into the texture
 * made in Start.
 */
using UnityEngine;

public class MeshRaycaster : MonoBehaviour
{
    public AvatarLoader loader;
    public Camera rayCamera;
    public Shader detectShader;

    private Texture2D texture;

    /// <summary>
    /// Assigned in Start, so it is null until the first Start has run.
    /// </summary>
    public static MeshRaycaster Singleton { private set; get; }

    private void Start()
    {
        texture = new Texture2D(1,1,TextureFormat.RGBAFloat, false, true);
        Singleton = this;
    }

    private void Update()
    {
    }

    public Renderer RaycastMesh(out int hitVertex, out float distance)
    {
        // With no loaded avatar (the default character is shown) there is no surface to find.
        Renderer[] renderers = loader.avatar != null ? loader.avatar.GetComponentsInChildren<Renderer>() : new Renderer[0];

        for( int i = 0; i < renderers.Length; i++ )
        {
            // The ID goes into the renderer's property block, as renderers may share a material.
            // IDs start at 1 so that a pixel value of 0 means no surface was hit.
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            renderers[i].GetPropertyBlock(block);
            block.SetFloat("_SurfaceID", i + 1);
            renderers[i].SetPropertyBlock(block);

            // These writes go to shared materials, so they reach every renderer that uses the same
            // material.
            Material[] materials = renderers[i].sharedMaterials;
            for( int j = 0; j < materials.Length; j++ )
            {
                if( materials[j] != null )
                {
                    if( !materials[j].HasProperty("_Color") )
                        materials[j].SetColor("_Color", Color.white);

                    if( !materials[j].HasProperty("_MainTex") )
                        materials[j].SetInt("_IgnoreTexture", 1);
                }
            }
        }

        // camera position
        Camera mainCamera = Camera.main;

        rayCamera.transform.position = mainCamera.transform.position;
        Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);

        // A 1x1 target samples only the view centre, so aligning rayCamera's forward axis with the
        // mouse ray makes its one pixel show what is under the cursor.
        rayCamera.transform.rotation = Quaternion.LookRotation(ray.direction, Vector3.up);

        // Float format with linear read-write keeps values above 1, such as IDs and vertex
        // indices, from being clamped or gamma-converted.
        RenderTexture tmpRT = RenderTexture.GetTemporary(1, 1, 16, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Linear, 1);

        RenderTexture.active = tmpRT;

        rayCamera.targetTexture = tmpRT;
        rayCamera.RenderWithShader(detectShader, "");

        texture.ReadPixels(new Rect(0f, 0f, 1f, 1f), 0, 0);
        texture.Apply();

        RenderTexture.active = null;
        rayCamera.targetTexture = null;
        RenderTexture.ReleaseTemporary(tmpRT);

        // Green holds the surface ID, red the vertex index and blue the distance; a green of 2.0
        // rounds to ID 2 and returns renderers[1].
        Color pixel = texture.GetPixel(0, 0);
        int surfaceId = Mathf.RoundToInt(pixel.g);
        if (surfaceId <= 0 || surfaceId > renderers.Length)
        {
            hitVertex = -1;
            distance = 0;
            return null;
        }

        hitVertex = Mathf.RoundToInt(pixel.r);
        distance = pixel.b;
        return renderers[surfaceId-1];
    }
}
