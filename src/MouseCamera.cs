/*
 * Orbits, zooms and pans the view from mouse drags held with modifier keys, and keeps those
 * adjustments as numbered presets in VSFConfig. Update turns per-frame mouse movement into
 * rotation, scale and position. These are applied on top of the anchor rotation, anchor scale and
 * camera position captured by Initialize. Reset reapplies the loaded preset or returns to those
 * originals, and the factor from ApplyFactor stretches only the camera's z offset.
 */
using UnityEngine;

public class MouseCamera : MonoBehaviour
{
    public Transform cameraAnchor;
    public Transform cam;
    public bool ctrlKey;
    public AlphaDilateCommandBuffer alphaDilate;
    public bool mirror;
    public bool landscape;

    Vector2 mousePos;
    /// <summary>
    /// Held state for the left, right and middle buttons; set on press and kept until that button's
    /// release.
    /// </summary>
    bool[] buttonPressed = new bool[3];
    Vector2 offset = new Vector2(1, 1);

    Vector2 rotation = new Vector2(0, 0);
    Vector3 position = new Vector3(0,0,0);
    float scale = 1.0f;
    float factor = 1.0f;

    Quaternion originalRotation;
    Vector3 originalPosition;
    Vector3 originalScale;

    bool gotCustom;
    int customId;
    string customIdStr = "";

    // Start is called before the first frame update
    void Start()
    {
        Initialize();
    }
    /// <summary>
    /// Worked example: originalPosition (0,1,-2), position (0.5,0,0) and factor 1.5 place the
    /// camera at (-0.5,1,-3).
    /// </summary>
    public void ApplyFactor(float f)
    {
        factor = f;
        Vector3 newPos = originalPosition - position;
        newPos.z *= factor;
        cam.localPosition = newPos;
    }
    public void Initialize()
    {
        originalRotation = cameraAnchor.localRotation;
        // Divides out the current zoom, so calling this after zooming still recovers the base
        // scale: localScale 2 at scale 2 gives 1.
        originalScale = cameraAnchor.localScale / scale;

        originalPosition = cam.localPosition;

    }
    public void SaveCustom()
    {
        VSFConfig.SetConfig("CustomCamera" + customIdStr + "Pos", position);
        VSFConfig.SetConfig("CustomCamera" + customIdStr + "Rot", rotation);
        VSFConfig.SetConfig("CustomCamera" + customIdStr + "Offset", offset);
        VSFConfig.SetConfig("CustomCamera" + customIdStr + "Scale", scale);
    }
    public void ClearCustom()
    {
        // An empty PosX makes the next LoadCustom fail on its first read, so gotCustom turns false
        // and Reset falls back to the original view.
        VSFConfig.SetConfig("CustomCamera" + customIdStr + "PosX", "");
    }
    bool GetFloat(string type, float defaultValue, out float outValue)
    {
        float parsed = 0f;
        string valueStr = VSFConfig.GetConfig("CustomCamera" + customIdStr + type, "");
        if ( valueStr != "" && Utility.ParseFloat(valueStr, out parsed) )
        {
            outValue = parsed;
            return true;
        }

        outValue = defaultValue;
        return false;
    }
    public void LoadCustom(bool haveCustom, int id)
    {
        gotCustom = haveCustom;
        customId = id;
        // ID 0 or below uses unnumbered keys such as CustomCameraPosX; ID 3 uses
        // CustomCamera3PosX.
        if ( customId > 0 )
            customIdStr = customId.ToString();
        else
            customIdStr = "";

        // The && chain stops at the first missing value: that field gets its default, later fields
        // keep their current values and gotCustom ends false.
        gotCustom = gotCustom && GetFloat("PosX", 0f, out position.x);
        gotCustom = gotCustom && GetFloat("PosY", 0f, out position.y);
        gotCustom = gotCustom && GetFloat("PosZ", 0f, out position.z);
        gotCustom = gotCustom && GetFloat("RotX", 0f, out rotation.x);
        gotCustom = gotCustom && GetFloat("RotY", 0f, out rotation.y);
        gotCustom = gotCustom && GetFloat("OffsetX", 1f, out offset.x);
        gotCustom = gotCustom && GetFloat("OffsetY", 1f, out offset.y);
        gotCustom = gotCustom && GetFloat("Scale", 0f, out scale);
    }
    public void Reset()
    {
        // Reloads from config, so drags made since the last save are discarded. A preset cleared
        // or incomplete since then goes back to the original view below.
        if( gotCustom )
            LoadCustom(true, customId);
        if( gotCustom )
        {
            // Yaw about the up axis comes first, then pitch about the right axis, both relative to
            // the captured rotation.
            cameraAnchor.localRotation = originalRotation * Quaternion.AngleAxis(rotation.x, Vector3.up) * Quaternion.AngleAxis(rotation.y, Vector3.right);
            cameraAnchor.localScale = originalScale * scale;
            Vector3 newPos = originalPosition - position;
            newPos.z *= factor;
            cam.localPosition = newPos;

            return;
        }


        rotation = new Vector2(0, 0);
        position = new Vector3(0, 0, 0);
        scale = 1.0f;
        cameraAnchor.localRotation = originalRotation;
        cameraAnchor.localScale = originalScale;

        cam.localPosition = new Vector3(originalPosition.x, originalPosition.y, originalPosition.z*factor);
    }
    public Vector3 GetRotation()
    {
        return cameraAnchor.localEulerAngles;
    }
    public void SetRotation(Vector3 r)
    {
        cameraAnchor.localEulerAngles = r;
    }
    // Update is called once per frame
    void Update()
    {
        if (!ctrlKey)
        {
            Cursor.visible = true;
        }

        if ( Input.GetMouseButtonDown( 0 ) || Input.GetMouseButtonDown( 1 ) || Input.GetMouseButtonDown( 2 ))
        {
            mousePos = 2 * new Vector2(Input.mousePosition.x/Screen.width, Input.mousePosition.y/Screen.height) - offset;

            for(int i=0;i<3; i++)
            {
                buttonPressed[i] = buttonPressed[i] || Input.GetMouseButtonDown(i);
            }
        }
        if(Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2))
        {
            for (int i = 0; i < 3; i++)
            {
                buttonPressed[i] = buttonPressed[i] && !Input.GetMouseButtonUp(i);
            }
        }
        Vector2 currentPos = 2 * new Vector2(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height) - offset;
        // With offset (1,1) coordinates run from -1 to 1, and mousePos is updated at the end of
        // every frame. That makes diff the movement since the previous frame, so a full-width drag
        // adds up to diff.x 2.
        Vector2 diff = (currentPos - mousePos);

        float x = 1;
        // With mirror set and alphaDilate both enabled and reallyActive, horizontal rotation and
        // panning are inverted.
        if (mirror && alphaDilate.enabled && alphaDilate.reallyActive)
        {
            x = -1;
        }
        

        bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        bool alt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
        // In ctrlKey mode, holding Ctrl allows only left-drag rotation, since zoom and pan below
        // require !ctrlKey. Otherwise Alt, or Ctrl with the right button held, enables control.
        if( (alt && !ctrlKey) || (ctrlKey && ctrl) || (!ctrlKey && ctrl && buttonPressed[1]))
        {
            if( buttonPressed[0] )
            {
                // Landscape swaps axes, so vertical drag yaws. At 180 degrees per unit of diff, a
                // full-width drag turns 360 degrees; % 360 keeps angles strictly between -360 and
                // 360.
                if( landscape )
                {
                    rotation.x = (rotation.x - x * 180 * diff.y) % 360;
                    rotation.y = (rotation.y - 180 * diff.x) % 360;
                }
                else
                {
                    rotation.x = (rotation.x + x*180 * diff.x) % 360;
                    rotation.y = (rotation.y - 180 * diff.y) % 360;
                }
                cameraAnchor.localRotation = originalRotation * Quaternion.AngleAxis(rotation.x, Vector3.up) * Quaternion.AngleAxis(rotation.y, Vector3.right);
                Cursor.visible = false;
            }
            
            if(!ctrlKey && Mathf.Abs(Input.mouseScrollDelta.y) > 0)
            {
                // Each wheel step of 1 changes scale by 0.2, and scrolling up lowers it: 1.0
                // becomes 0.8, and the value stops at 0.2.
                scale = scale - Input.mouseScrollDelta.y * 0.2f;
                if (scale < 0.2f)
                    scale = 0.2f;

                cameraAnchor.localScale = originalScale * scale;
            }

            if (!ctrlKey && !ctrl && alt && buttonPressed[1])
            {
                // Dragging up by half the screen height (diff.y 1) adds 2 to scale.
                scale = scale + diff.y*2;
                if (scale < 0.2f)
                    scale = 0.2f;

                cameraAnchor.localScale = originalScale * scale;
                Cursor.visible = false;
            }

            if( !ctrlKey)
            {
                if((alt && buttonPressed[2]) || (ctrl && buttonPressed[1]))
                {
                    // position is subtracted from originalPosition, so increasing it moves the
                    // camera the opposite way along that local axis.
                    position.x = position.x + x*diff.x;
                    position.y = position.y + diff.y;
                    Vector3 newPos = originalPosition - position;
                    newPos.z *= factor;
                    cam.localPosition = newPos;
                    Cursor.visible = false;
                }
            }
        }
        mousePos = currentPos;
    }
}
