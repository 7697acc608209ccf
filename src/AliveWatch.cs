/*
 * Runs two checks each frame. First, it counts tracked points that lie near each edge of the
 * camera image, stores the four counts in the command buffer's guardian vector and shows the
 * matching guardian objects. Second, it shows an error object while the tracker must be alive but
 * is not. It also starts or stops the tracker through the launcher once the requested state from
 * SetTarget has differed from the applied state for several frames in a row.
 */
using OpenSee;
using UnityEngine;

//This script makes sure that trackers are alive and trying to restart them if they seem unresponsive
public class AliveWatch : MonoBehaviour {

    public OpenSee.OpenSee openSee;
    public OpenSeeLauncher openSeeLauncher;
    public SwitchTrackerOptions switchTrackerOptions;
    public AlphaDilateCommandBuffer alphaDilateCommandBuffer;
    public GameObject[] guardians;
    public GameObject error;
	public bool mustAlive = true;
	/// <summary>
	/// actualState is what was last applied and targetState is what SetTarget requested; grace
	/// counts down the frames left before a mismatch is acted on.
	/// </summary>
	private bool actualState = true, targetState = true;
	private int grace = 5;

    /// <summary>
    /// Only records the request; Update applies it after the grace period.
    /// </summary>
    public void SetTarget(bool target) {
        targetState = target;
    }

    void Update(){

        // The guardian pass runs only when exactly four guardian objects are assigned, indexed
        // top, bottom, right, left.
        if (alphaDilateCommandBuffer != null && openSee != null && guardians != null && guardians.Length == 4) {
            OpenSee.OpenSee.OpenSeeData[] trackingData = openSee.trackingData;
            // Cleared every frame so the counts show only the current frame; with no tracking data
            // the guardian stays zero and the guardians are hidden.
            alphaDilateCommandBuffer.guardian = new Vector4(0,0,0,0);
            if (trackingData == null) {
                trackingData = new OpenSee.OpenSee.OpenSeeData[0];
            }
            foreach (GameObject guardian in guardians) {
                guardian.SetActive(false);
            }
            // A null trackingData array was replaced by an empty one above, so this loop then does
            // nothing.
            foreach (OpenSee.OpenSee.OpenSeeData openSeeData in trackingData){
                // Check for suspicious tracking data
                if (DetectWine.wineDetected) {
                    break;
                }
                if (openSeeData != null){
                    Vector2 resolution = openSeeData.cameraResolution;
                    // Margins are 15% of each axis. Example: at 640x480, xMargin = 96 and yMargin
                    // = 72, so a point at y = 50 adds to guardian.x and shows guardians[0].
                    float xMargin = (resolution.x * 0.15f);
                    float yMargin = (resolution.y * 0.15f);
                    // Reads the first 66 entries of points for each face; one point can count
                    // toward two edges at once, such as a corner.
                    for (int i=0;i<66;i++){
                        Vector2 v = openSeeData.points[i];
                        if (v.y < yMargin){
                            alphaDilateCommandBuffer.guardian.x++;
                            guardians[0].SetActive(true);
                        }
                        if (v.y > resolution.y - yMargin){
                            alphaDilateCommandBuffer.guardian.y++;
                            guardians[1].SetActive(true);
                        }
                        if (v.x > resolution.x - xMargin){
                            alphaDilateCommandBuffer.guardian.z++;
                            guardians[2].SetActive(true);
                        }
                        if (v.x < xMargin){
                            alphaDilateCommandBuffer.guardian.w++;
                            guardians[3].SetActive(true);
                        }
                    }
                }
            }
        }

        if (openSeeLauncher == null || error == null) {
            return;
        }

		// The two conditions are exact opposites, so exactly one of these branches runs every
		// frame.
		if (mustAlive && !openSeeLauncher.trackerAlive) {
            error.SetActive(true);
		}
		if (!mustAlive || openSeeLauncher.trackerAlive) {
            error.SetActive(false);
		}

		// A mismatch is acted on in its sixth consecutive frame: grace falls 5→0 over five frames
		// and the switch happens on the next. Any frame where the states match resets the count.
		if (actualState == targetState) {
			grace = 5;
		} else {
			if (grace > 0) {
				grace--;
            } else {
                if (targetState) {
                    // Settings are applied before StartTracker so the launch uses them; a false
                    // return shows the error at once.
                    switchTrackerOptions.ApplySettings();
                    if (!openSeeLauncher.StartTracker()) {
                        error.SetActive(true);
                    }
                } else {
                    openSeeLauncher.StopTracker();
                }
				// Updating mustAlive with the state keeps the error check above from flagging a
				// tracker that was stopped on purpose.
				mustAlive = targetState;
				actualState = targetState;
			}
		}
    }
}
