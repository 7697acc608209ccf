/*
 * Lets the user pick a background image, shows it in a preview and hands it to the alpha-dilate
 * command buffer, remembering the file in config. SettingInit runs once, whether Start or an
 * earlier caller triggers it: it wires both buttons and reloads the saved file. OnClick opens a
 * file dialog and replaces the image, and OnClickUnload reverts to the black texture. All three
 * keep the preview, the unload button and the "BackgroundFile" entry in step, so when no image is
 * loaded both widgets are hidden and the saved path is empty.
 */
using System.IO;
using System;
using UnityEngine;
using UnityEngine.UI;

public class LoadBackground : MonoBehaviour, ISettingInit
{
    public AlphaDilateCommandBuffer alphaDilate;
    public Image preview;
    public Button unloadBtn;
    public Texture2D blackTex;

    void Start ()
    {
        SettingInit();
    }

    private bool settingInitDone = false;
    public void SettingInit()
    {
        if (settingInitDone) return;
        settingInitDone = true;

        GetComponent<Button>().onClick.AddListener(OnClick);
        unloadBtn.onClick.AddListener(OnClickUnload);
        preview.gameObject.SetActive(false);
        unloadBtn.gameObject.SetActive(false);

        var path = VSFConfig.GetConfig("BackgroundFile", "");
        // The black texture is set first so that a missing or unreadable saved file still leaves a
        // defined background.
        alphaDilate.background = blackTex;
        if(path != "" && File.Exists(path))
        {
            var image = LoadTex(path);
            if(image == null)
            {
                // A saved file that no longer decodes is forgotten here, so it is not retried on
                // the next start.
                preview.gameObject.SetActive(false);
                VSFConfig.SetConfig("BackgroundFile", "");
                unloadBtn.gameObject.SetActive(false);
                return;
            }
            unloadBtn.gameObject.SetActive(true);
            preview.gameObject.SetActive(true);
            preview.sprite = Sprite.Create(
                image,
                new Rect(0, 0, image.width, image.height),
                new Vector2(0.5f, 0.5f),
                100
            );
            alphaDilate.background = image;
        }

    }
    private Texture2D LoadTex(string path)
    {
        try
        {
            // The 1280x720 size is only a starting value, because LoadImage resizes the texture to
            // the decoded image. Returns null when decoding fails or reading throws.
            var image = new Texture2D(1280, 720);
            var bytes = File.ReadAllBytes(path);
            if(image.LoadImage(bytes) == false) return null;
            return image;
        }
        catch
        {
        }
        return null;
    }

    private void OnClick ()
    {
        var filters = new ShellFileDialogs.Filter[] {
            new ShellFileDialogs.Filter("PNG", new string[] { "png" }),
            new ShellFileDialogs.Filter("JPEG", new string[] { "jpg" }),
            new ShellFileDialogs.Filter ("All files", new string[] { "*" })
        };
        var path = System.Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        var configuredDirectory = VSFConfig.GetConfig("BackgroundDirectory", path);
        // Falls back to the Pictures folder when no directory is saved or the saved one no longer
        // exists.
        if (System.IO.Directory.Exists(configuredDirectory))
        {
            path = configuredDirectory;
        }
        var selection = ShellFileDialogs.FileOpenDialog.ShowSingleSelectDialog(System.IntPtr.Zero,
            "Load image", path, null, filters, 0);
        if(selection == null || selection == "" || ! File.Exists(selection)) return;
        try
        {
            var image = LoadTex(selection);
            if(image == null)
            {
                QuitCheck.MessageBox(QuitCheck.GetActiveWindow(), "Loading image failed.", "Error", 8208);
                alphaDilate.background = blackTex;
                preview.gameObject.SetActive(false);
                VSFConfig.SetConfig("BackgroundFile", "");
                unloadBtn.gameObject.SetActive(false);
                return;
            }
            unloadBtn.gameObject.SetActive(true);
            preview.gameObject.SetActive(true);
            // The previously loaded image and its sprite are no longer used.
            if (preview.sprite != null)
            {
                Destroy(preview.sprite.texture);
                Destroy(preview.sprite);
            }
            preview.sprite = Sprite.Create(
                image,
                new Rect(0, 0, image.width, image.height),
                new Vector2(0.5f, 0.5f),
                100
            );
            alphaDilate.background = image;
            // Config is written only after a successful load, and the directory is kept so the
            // next dialog opens there.
            VSFConfig.SetConfig("BackgroundFile", selection);
            VSFConfig.SetConfig("BackgroundDirectory", Path.GetDirectoryName(selection));
        }
        catch
        {
        }
    }

    private void OnClickUnload ()
    {
        // Unloading swaps back to black and clears the saved path, but leaves the preview sprite
        // assigned, only hidden.
        alphaDilate.background = blackTex;
        preview.gameObject.SetActive(false);
        VSFConfig.SetConfig("BackgroundFile", "");
        unloadBtn.gameObject.SetActive(false);
    }
}
