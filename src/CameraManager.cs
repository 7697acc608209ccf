using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using VSeeFace;

public class CameraManager : MonoBehaviour, ICameraManager
{
	private HashSet<Camera> cameras = new HashSet<Camera>();
	private HashSet<Camera> seenCameras = new HashSet<Camera>();
	private List<Camera> priority = new List<Camera>();
	public PostProcessingSetup postProcessingSetup;
	public PostProcessResources postProcessResources;

	// Main / default camera
	private Camera mainCam;
	private PostProcessLayer mainPP;

	// Most prioritized camera
	private static Camera activeCam;
	private PostProcessLayer activePP;
	private AlphaDilateCommandBuffer alphaDilate;
	private SpoutExport spoutExport;
	public static Color bgColor = new Color(.5f, .5f, .5f, 0);

	public static Camera GetActiveCam() {
		return activeCam;
	}

	public void Reinitialize()
	{
		// Empty collections
		cameras.Clear();
		seenCameras.Clear();
		priority.Clear();

		// Grab default camera and initialize it
		mainCam = GetComponent<Camera>();
		mainCam.backgroundColor = bgColor;
		mainPP = GetComponent<PostProcessLayer>();
		activeCam = mainCam;
		activePP = mainPP;
		activeCam.enabled = true;
		activePP.enabled = postProcessingSetup.enabledPP;

		// Add it to the collections
		cameras.Add(mainCam);
		seenCameras.Add(mainCam);
		priority.Add(mainCam);
		mainCam.enabled = true;

		alphaDilate.SetCamera(mainCam);
		spoutExport.SetCamera(mainCam);
	}

	public void SetupCamera(Camera cam)
	{
		if (cam == null)
		{
			return;
		}
		cam.cullingMask = mainCam.cullingMask;
		cam.forceIntoRenderTexture = true;
		cam.renderingPath = RenderingPath.DeferredShading;
		cam.targetDisplay = 0;
		cam.stereoTargetEye = StereoTargetEyeMask.None;
		// Depth -1 draws before cameras at the default depth 0.
		cam.depth = -1f;
		// seenCameras keeps a camera from getting a second PostProcessLayer when it is set up
		// again.
		if (!seenCameras.Contains(cam))
		{
			// This camera hasn't been seen, so make a postprocessing stack for it.
			PostProcessLayer postProcessLayer = cam.gameObject.AddComponent<PostProcessLayer>();
			postProcessLayer.Init(postProcessResources);
			// No antialiasing; stop NaNs from propagating into the image.
			postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.None;
			postProcessLayer.stopNaNPropagation = true;
			// Match main camera's volume layer.
			postProcessLayer.volumeLayer = mainCam.gameObject.GetComponent<PostProcessLayer>().volumeLayer;
			postProcessLayer.volumeTrigger = cam.transform;
			seenCameras.Add(cam);
		}
		if(mainCam != activeCam)
		{
			// Just in case!
			activePP.antialiasingMode = mainPP.antialiasingMode;
			activePP.subpixelMorphologicalAntialiasing.quality = mainPP.subpixelMorphologicalAntialiasing.quality;
		}

		VSF_MainCamera extraCam = cam.gameObject.GetComponent<VSF_MainCamera>();
		// cam must carry a VSF_MainCamera; with disableSetup it keeps its own background colour
		// and clear flags.
		if(extraCam.disableSetup)
		{
			// We don't need the defaults.
			return;
		}
		cam.backgroundColor = bgColor;
		cam.clearFlags = mainCam.clearFlags;
	}

	public void UpdateCameraState(Camera cam, bool active)
	{
		// Don't turn this camera on if it doesn't exist!
		if (cam == null && active)
		{
			return;
		}

		// Are we making a significant change?
		bool significant = false;

		// A deactivated camera leaves both cameras and priority, so the previous most recent
		// camera takes over.
		if (cameras.Contains(cam) && !active)
		{
			cam.enabled = false;
			cameras.Remove(cam);
			priority.Remove(cam);
			significant = true;
		}

		if (active)
		{
			cam.enabled = true;
			if (!cameras.Contains(cam))
			{
				cameras.Add(cam);
			}
			else
			{
				// An already active camera is removed and re-added at the end so it becomes the
				// newest; priority never holds duplicates.
				priority.Remove(cam);
			}
			priority.Add(cam);

			// Turn it on and handle deferral
			if (!seenCameras.Contains(cam))
			{
				SetupCamera(cam);
			}
			significant = true;
		}

		// Update what camera is the most recent change
		if (significant)
		{
			// priority runs from oldest to newest activation, so its last entry is the most
			// recently activated camera.
			activeCam = priority[priority.Count - 1];

			// Turn off all other cameras
			foreach (Camera c in cameras)
			{
				if(c == null)
				{
					continue;
				}
				if (c != activeCam)
				{
					c.enabled = false;
					// Every camera reaching this loop is expected to carry a PostProcessLayer.
					c.gameObject.GetComponent<PostProcessLayer>().enabled = false;
				}
			}

			// NPE checks
			if (activeCam == null || activePP == null || alphaDilate == null || spoutExport == null)
			{
				return;
			}

			// Make the most prioritized camera render at the end
			activeCam.enabled = true;
			activePP = activeCam.gameObject.GetComponent<PostProcessLayer>();
			activePP.enabled = true;
			alphaDilate.SetCamera(activeCam);
			spoutExport.SetCamera(activeCam);
		}
	}

	void Start()
	{
		// Both must be fetched before Reinitialize, which calls SetCamera on them.
		alphaDilate = GetComponent<AlphaDilateCommandBuffer>();
		spoutExport = GetComponent<SpoutExport>();

		// Load the capture card bg if it exists
		string captureCardBg = VSFConfig.GetConfig("CaptureCardBG", "");
		Color outBg;
		// An empty or unparsable value keeps the default grey; a valid colour replaces it and
		// turns alpha dilation off.
		if(captureCardBg != "" && ColorUtility.TryParseHtmlString(captureCardBg, out outBg))
		{
			bgColor = outBg;
			alphaDilate.actuallyDisabled = true;
		}
		Reinitialize();
	}
}
