/*
 * Fills the hub list from either tab by requesting up to 100 models and rebuilding one row per
 * model, whose button selects that model. The selection lives in a static field that the
 * conditions view and the loader also read. API errors show in the root view's message, which
 * every refresh hides first.
 */
using System.Collections.Generic;
using System.Linq;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Api.Legacy;
using UnityEngine;
using UnityEngine.UI;
using VRoidSDK.Examples.Core.View;
using VRoidSDK.Examples.Core.View.Parts;

/// <summary>
/// The VRoid Hub model list: the account's models (tab 0) or the hearted ones (tab 1), one row each with
/// name and thumbnail. Choosing a row selects its model and shows its conditions of use.
/// </summary>
public class VRoidAvatarSelect : MonoBehaviour
{
    /// <summary>
    /// Null while no hub model is chosen, which VRoidAvatarInfo.Approved treats as approved.
    /// </summary>
    public static CharacterModel selectedAvatar;

    public RootView rootView;
    public Tab tab;
    public Transform content;
    public GameObject rowPrefab;

    public void ShowTab(int index)
    {
        tab.ActiveIndex = index;
        Refresh();
    }

    public void Refresh()
    {
        rootView.ApiErrorMessage.Active = false;
        if (tab.ActiveIndex == 1)
            HubApi.GetHearts(100, Show, ShowError);
        else
            HubApi.GetAccountCharacterModels(100, Show, ShowError);
    }

    public void Clear()
    {
        // Children are copied first; SetParent detaches each row at once, as Destroy only takes
        // effect at the end of the frame.
        foreach (var row in content.Cast<Transform>().ToList())
        {
            row.SetParent(null, false);
            Destroy(row.gameObject);
        }
    }

    public void Select(CharacterModel model)
    {
        selectedAvatar = model;
        VRoidAvatarInfo.instance.Show(model);
    }

    private void Show(List<CharacterModel> models)
    {
        Clear();
        foreach (var model in models)
        {
            var row = Instantiate(rowPrefab, content, false);
            row.name = model.id;
            row.SetActive(true);
            row.GetComponentInChildren<Text>().text = model.name;
            row.GetComponentInChildren<LoadImage>().Load(model.portrait_image);
            // Each row's lambda captures the model of its own iteration.
            row.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => Select(model));
        }
    }

    private void ShowError(ApiErrorFormat error)
    {
        rootView.ApiErrorMessage.Text = error.message;
        rootView.ApiErrorMessage.Active = true;
    }
}
