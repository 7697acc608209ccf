/*
 * Loads an audio file through a coroutine and loops it with a pause between plays. While it plays,
 * the lip-sync driver is told to use canned input. Update replays the clip once more than three
 * seconds have passed since it was last seen playing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioPlayer : MonoBehaviour {
    public OpenSeeVRMDriver openSeeVRMDriver;
    public AudioSource audioSource;
    private bool playing = false;
    private float last = 0;
    private IEnumerator coroutine = null;

    public void Play(string filename) {
        audioSource.Stop();
        coroutine = LoadFile(filename);
        StartCoroutine(coroutine);
    }

    private IEnumerator LoadFile(string filename) {
        var fileLoc = new Uri(System.IO.Path.GetFullPath(filename)).AbsoluteUri;
        using(WWW www = new WWW(fileLoc)) {
            yield return www;
            audioSource.clip = www.GetAudioClip();
            audioSource.clip.name = filename;
        }
        // These flags are set only after the clip has loaded, so the driver switches to canned
        // input with the clip already assigned.
        openSeeVRMDriver.useCanned = true;
        openSeeVRMDriver.initializeLipSync = true;
        playing = true;
        // Setting last here means the first playback begins in Update about three seconds after
        // loading, not right away.
        last = Time.time;
    }

    public void Stop() {
        if (coroutine != null) StopCoroutine(coroutine);
        playing = false;
        openSeeVRMDriver.useCanned = false;
        openSeeVRMDriver.initializeLipSync = false;
        audioSource.Stop();
    }

    void Update() {
        // Example: a clip that ends at t=10 is restarted on the first frame after t=13.
        if (playing && audioSource.clip.isReadyToPlay && !audioSource.isPlaying && Time.time > last + 3) {
            audioSource.Stop();
            audioSource.Play();
        } else if (!playing && audioSource.isPlaying) {
            audioSource.Stop();

        } else {
            if (playing && audioSource.isPlaying) {
                last = Time.time;
            }
        }
    }
}
