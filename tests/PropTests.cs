/*
 * Checks the prop features through the text-command fixture. These are the image library with its
 * thumbnails and the propList.ini file, placing a prop by pressing a library entry and dragging
 * it, the keyboard and mouse edits while it is held, the prop settings window, and the Leap
 * tracker gizmo. Test images come from PropFiles, and asserts read the transforms, components, the
 * list file and the settings text. Expected gizmo movement is computed from the main camera, one
 * world unit in front of it.
 */
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class PropTests
    {
        const string Base = "LeapTracking/TrackerBase";
        const string List = "Canvas/Props/List/";
        const string Settings = "Canvas/PropSettings/";

        /// <summary>
        /// The list file holds one image path per line, in the order the images were added.
        /// </summary>
        static string ListFile(SceneFixture s) { return Path.Combine(s.DataPath, "propList.ini"); }
        /// <summary>
        /// true includes inactive PropImages in the result.
        /// </summary>
        static PropImage[] Images(SceneFixture s) { return s.Find("Canvas/PropImages").GetComponentsInChildren<PropImage>(true); }

        /// <summary>Adds an image through the dialog and waits until its thumbnail has loaded.</summary>
        static RawImage Add(SceneFixture s, string file)
        {
            PlayerConsole.Feed(file);
            s.Run("click Canvas/Props/Add");
            // The entry is named after the file name without its folder.
            return Loaded(s, Path.GetFileName(file));
        }

        static RawImage Loaded(SceneFixture s, string entry)
        {
            // Polls up to 200 frames, 5 ms apiece, while the entry is missing or its texture is
            // unset. One more frame then lets layout catch up.
            for (int i = 0; i < 200 && s.Find(List + entry + "/Image")?.GetComponent<RawImage>().texture == null; i++) { Thread.Sleep(5); s.Frames(1); }
            s.Frames(1);
            return s.Get<RawImage>(List + entry + "/Image");
        }

        /// <summary>Presses a library entry at (x, y): a new prop follows the mouse until the button is let go.</summary>
        static PropImage Press(SceneFixture s, string entry, int x = 300, int y = 200)
        {
            s.Run("mouse " + x + " " + y, "press " + List + entry + "/Image");
            // The new prop is taken to be the last PropImage under Canvas/PropImages.
            return Images(s).Last();
        }

        /// <summary>Presses the handle at (x, y), drags the mouse by (dx, dy) and lets go.</summary>
        static void Drag(SceneFixture s, string handle, float x, float y, float dx, float dy)
        {
            s.Run("mouse " + x + " " + y, "press " + handle);
            s.Run("mouse " + (x + dx) + " " + (y + dy));
            s.Run("button 0 up");
        }

        /// <summary>
        /// Turns a screen point into a world point one unit in front of the camera. Both gizmo
        /// tests compute their expected movement from this.
        /// </summary>
        static Vector3 AtDepth1(float x, float y) { return Camera.main.ScreenToWorldPoint(new Vector3(x, y, 1f)); }

        [Fact]
        public void GizmoHandlesMoveAndTurnLeapTrackerWhichIsSaved()
        {
            using var s = new SceneFixture();
            var tracker = s.Find(Base).transform;
            var start = tracker.position;
            Drag(s, "LeapTracking/GizmoPos/X", 600, 300, 100, 0);
            // A 100-pixel drag to the right on the X handle moves the tracker by the world-space x
            // distance between those two screen points at depth 1, and leaves y alone.
            Assert.Equal(start.x + (AtDepth1(700, 300) - AtDepth1(600, 300)).x, tracker.position.x, 4);
            Assert.Equal(start.y, tracker.position.y, 4);

            var ring = Camera.main.WorldToScreenPoint(tracker.position);
            Drag(s, "LeapTracking/GizmoRot/Y", ring.x, ring.y, 100, 0);
            var turned = tracker.rotation;
            // The rotation in degrees is expected to equal the world length of a 100-pixel drag at
            // depth 1, multiplied by 100.
            Assert.Equal((AtDepth1(100, 0) - AtDepth1(0, 0)).magnitude * 100f, Quaternion.Angle(Quaternion.identity, turned), 2);
            // The Y ring turns the forward direction by more than 1° while the up direction stays
            // vertical.
            Assert.True(Vector3.Angle(Vector3.forward, turned * Vector3.forward) > 1f && Mathf.Abs((turned * Vector3.up).y - 1f) < 1e-4f);
            s.Frames(100);
            // The saved offset uses the invariant culture, so the decimal point is '.' whatever
            // the machine's locale.
            Assert.Contains("LeapMotionOffsetX=" + tracker.localPosition.x.ToString(System.Globalization.CultureInfo.InvariantCulture), s.Settings);

            s.Restart();
            tracker = s.Find(Base).transform;
            Assert.True((tracker.position - new Vector3(start.x + (AtDepth1(700, 300) - AtDepth1(600, 300)).x, start.y, start.z)).magnitude < 1e-4f);
            Assert.True(Quaternion.Angle(turned, tracker.rotation) < 0.01f);
        }

        [Fact]
        public void GizmoMovesOnlyAlongItsAxis()
        {
            using var s = new SceneFixture();
            var tracker = s.Find(Base).transform;
            var start = tracker.position;
            Drag(s, "LeapTracking/GizmoPos/Y", 600, 300, 80, -60);
            var moved = tracker.position - start;
            // The Y handle keeps only the vertical part of the diagonal drag, which is the y
            // distance between (600,300) and (680,240) at depth 1.
            Assert.Equal((AtDepth1(680, 240) - AtDepth1(600, 300)).y, moved.y, 4);
            Assert.Equal(0f, moved.x, 5);
            Assert.Equal(0f, moved.z, 5);
        }

        [Fact]
        public void LibraryShowsThumbnailsKeepsTheListDropsMissingFilesAndDeletes()
        {
            using var s = new SceneFixture();
            var png = PropFiles.Png(s.DataPath, "wide.png", 200, 100);
            // A 2×1 GIF with two frames of 100 ms each, filled with palette colours 0 and 1.
            var gif = PropFiles.Gif(s.DataPath, "anim.gif", 2, new[] { new[] { 0 }, new[] { 1 } }, new[] { 100, 100 });
            Assert.Equal(200, Add(s, png).texture.width);
            var anim = Add(s, gif);
            var shown = anim.texture;
            s.Frames(7);
            // After 7 frames the thumbnail shows a different texture object, so the animation has
            // advanced.
            Assert.NotSame(shown, anim.texture);
            Assert.Equal(new[] { png, gif }, File.ReadAllLines(ListFile(s)));

            Press(s, "anim.gif");
            s.Run("button 0 up");
            Press(s, "wide.png");
            s.Run("button 0 up");
            // Deleting the anim.gif library entry also removes its placed prop, leaving only the
            // wide.png one.
            s.Run("click " + List + "anim.gif/Image/Delete");
            Assert.Null(s.Find(List + "anim.gif"));
            Assert.Equal(new[] { png }, File.ReadAllLines(ListFile(s)));
            Assert.Single(Images(s));

            s.Restart();
            Assert.NotNull(Loaded(s, "wide.png").texture);
            File.Delete(png);
            // Once the file is gone, the next start drops its entry and writes the list back
            // empty.
            s.Restart();
            Assert.Equal(0, s.Find("Canvas/Props/List").transform.childCount);
            Assert.Empty(File.ReadAllLines(ListFile(s)));
        }

        [Fact]
        public void PropFollowsMouseScalesTurnsMirrorsTogglesOnTopDeletesAndStaysOnScreen()
        {
            // The tutorial flag and the avatar file are written before Restart, then the avatar is
            // loaded through the start screen with its path queued for the dialog.
            using var s = new SceneFixture(false);
            File.WriteAllText(Path.Combine(s.DataPath, "settings.ini"), "TutorialDone=1\n");
            File.WriteAllBytes(Path.Combine(s.DataPath, "m.vrm"), new VrmFiles().Build());
            s.Restart();
            s.Frames(40);
            PlayerConsole.Feed(Path.Combine(s.DataPath, "m.vrm"));
            s.Run("click Canvas/StartScreen/Avatars/Add");
            s.Run("click Canvas/StartScreen/Avatars/List/m.vrm", "click Canvas/StartScreen/Avatars/Load");
            Assert.NotEmpty(s.Get<AvatarLoader>("AvatarLoader").avatar.GetComponentsInChildren<Renderer>());
            Add(s, PropFiles.Png(s.DataPath, "a.png", 10, 10));
            var image = Press(s, "a.png").transform;
            var start = image.position;
            Assert.True(s.Find("Canvas/DragHint").activeSelf);
            s.Run("mouse 350 260");
            // The held prop moves by the mouse delta: from (300,200) to (350,260) is (50,60,0).
            Assert.Equal(start + new Vector3(50, 60, 0), image.position);
            s.Run("scroll 2");
            s.Run("hold LeftShift", "scroll 3");
            s.Run("release LeftShift", "key X");
            s.Run("key Y");
            // The two scrolls and the X and Y keys together leave the scale at 1.1 with x and y
            // negated and the z angle at 6°.
            Assert.Equal(new Vector3(-1.1f, -1.1f, 1.1f), image.localScale);
            Assert.Equal(6f, image.localEulerAngles.z, 3);
            // A middle-button click while the prop is held switches alwaysOnTop on.
            s.Run("button 2 down");
            s.Run("button 2 up");
            Assert.True(image.GetComponent<PropImage>().prop.currentSettings.alwaysOnTop);
            s.Run("button 0 up");
            Assert.True(image.gameObject.activeSelf);
            // After letting go, the screen image stays active while the world prop object is
            // inactive, which the tree output also shows.
            Assert.False(image.GetComponent<PropImage>().prop.gameObject.activeSelf);
            Assert.Contains("\nProp(Clone) (inactive)\n", s.Run("tree"));
            Assert.False(s.Find("Canvas/DragHint").activeSelf);

            var second = Press(s, "a.png");
            // Delete while a new prop is held removes it. After one frame the destroyed object
            // compares equal to null.
            s.Run("key Delete");
            s.Frames(1);
            Assert.True(second == null);
            Assert.Single(Images(s));
        }

        [Fact]
        public void SettingsWindowShowsTheSelectedPropAndAppliesToItAndClearRemovesAll()
        {
            using var s = new SceneFixture();
            Add(s, PropFiles.Png(s.DataPath, "a.png", 10, 10));
            var a = Press(s, "a.png");
            s.Run("button 0 up", "click Canvas/Props/Settings");
            // The settings window applies its changes to the prop just placed, a.
            s.Run("set " + Settings + "Distance 0.2", "set " + Settings + "AlwaysOnTop on", "click " + Settings + "MirrorX");
            Assert.Equal(0.2f, a.prop.currentSettings.distanceToAvatar);
            Assert.True(a.prop.currentSettings.alwaysOnTop);
            Assert.True(a.transform.localScale.x < 0);
            var b = Press(s, "a.png");
            s.Run("button 0 up", "set " + Settings + "Distance 0.3");
            Assert.Equal(0.3f, b.prop.currentSettings.distanceToAvatar);
            // Changing the distance for b leaves a's value unchanged.
            Assert.Equal(0.2f, a.prop.currentSettings.distanceToAvatar);
            // The path names the first PropImage(Clone), which is a. The slider then shows a's
            // 0.2.
            s.Run("mouse 0 0", "press Canvas/PropImages/PropImage(Clone)");
            Assert.Equal(0.2f, s.Get<Slider>(Settings + "Distance").value);
            // Clear removes every prop, and both prop objects are destroyed one frame later.
            s.Run("button 0 up", "click " + Settings + "Clear");
            s.Frames(1);
            Assert.Empty(Images(s));
            Assert.True(a.prop == null && b.prop == null);
        }

        [Fact]
        public void GifFramesShowForTheirDelays()
        {
            using var s = new SceneFixture();
            var thumb = Add(s, PropFiles.Gif(s.DataPath, "t.gif", 2, new[] { new[] { 0 }, new[] { 1 } }, new[] { 100, 300 }));
            // Runs of frames showing the red first picture and the green second one, at 60 frames a second.
            var runs = new System.Collections.Generic.List<(bool red, int frames)>();
            // Records the thumbnail's pixel colour on each of 80 frames as runs of equal colour.
            for (int i = 0; i < 80; i++, s.Frames(1))
            {
                bool red = ((Texture2D)thumb.texture).GetPixel(0, 0).r > 0.5f;
                if (runs.Count == 0 || runs[^1].red != red) runs.Add((red, 0));
                runs[^1] = (red, runs[^1].frames + 1);
            }
            // At 60 frames a second, 100 ms gives 6 frames and 300 ms gives 18. The first run is
            // skipped because it may have started partway through.
            Assert.Contains((true, 6), runs.Skip(1));
            Assert.Contains((false, 18), runs.Skip(1));
            // Inner runs, without the first and the possibly cut-off last one, have exactly two
            // lengths.
            Assert.Equal(2, runs.Skip(1).SkipLast(1).Select(r => r.frames).Distinct().Count());
        }

        [Fact]
        public void ThumbnailScreenImageAndQuadKeepTheImageAspect()
        {
            using var s = new SceneFixture();
            var thumb = Add(s, PropFiles.Png(s.DataPath, "tall.png", 100, 200));
            // A 100×200 image keeps its 1:2 shape: 32×64 as a thumbnail, 50×100 on screen, and a
            // 0.5×1 quad.
            Assert.Equal(new Vector2(32, 64), thumb.rectTransform.rect.size);
            var image = Press(s, "tall.png");
            s.Frames(1);
            Assert.Equal(new Vector2(50, 100), ((RectTransform)image.transform).rect.size);
            Assert.Equal(new Vector3(0.5f, 1f, 1f), image.prop.transform.GetChild(0).localScale);
        }

        [Fact]
        public void ListSkipsBlankLinesAndCancelledDialogAddsNothing()
        {
            using var s = new SceneFixture(false);
            var png = PropFiles.Png(s.DataPath, "a.png", 4, 4);
            // Blank lines are skipped and a missing file is dropped when the list is read at
            // start.
            File.WriteAllLines(ListFile(s), new[] { "", png, "", Path.Combine(s.DataPath, "gone.png") });
            s.Restart();
            // An empty answer stands for a cancelled dialog, which adds no entry.
            PlayerConsole.Feed("");
            s.Run("click Canvas/Props/Add");
            Assert.Equal(1, s.Find("Canvas/Props/List").transform.childCount);
            // The list is written back with the one existing image only.
            Assert.Equal(new[] { png }, File.ReadAllLines(ListFile(s)));
        }
    }
}
