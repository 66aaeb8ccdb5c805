/*
 * Lets the player pick a screen resolution and fullscreen mode, and applies them after a
 * confirmation popup. choosedResolution holds the pending choice and currentResolution the size
 * read when the panel awoke; the caption shows the pending choice. Applying calls
 * Screen.SetResolution and then reloads scene 0.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;

public class GraphicsSettingsPanel : BasePanel
{
    private Resolution choosedResolution;
    private Resolution currentResolution;

    [SerializeField]
    private TextMeshProUGUI title;
    [SerializeField]
    private Toggle fullscreen;
    [SerializeField]
    private TextMeshProUGUI resolutionCaption;

    protected override void Awake()
    {
        base.Awake();
        _isPopup = true;

        // The starting size is the main camera's pixel size; only width and height are set.
        currentResolution = new Resolution()
        {
            height = Camera.main.pixelHeight,
            width = Camera.main.pixelWidth
        };
        choosedResolution = currentResolution;
        fullscreen.isOn = Screen.fullScreen;
    }

    public override void Show()
    {
        base.Show();
        RefreshUI();
        
    }

    public override void OnLocalizationUpdated()
    {
        title.text = LocalizationProvider.GetString(StringKey.GRAPHICS_SETTINGS_PANEL_TITLE);
    }

    private void RefreshUI()
    {
        resolutionCaption.text = string.Format("{0}x{1}", choosedResolution.width, choosedResolution.height);
    }

    public void OnResolutionChange()
    {
        List<ChooseItemTemplate> elements = new List<ChooseItemTemplate>();
        for (int i = 0; i < Screen.resolutions.Length; i++)
        {
            string text = string.Format("{0}x{1}", Screen.resolutions[i].width, Screen.resolutions[i].height);
            // Copied into a local on each iteration, so each choice's closure keeps its own
            // resolution instead of sharing the loop index.
            Resolution resolution = Screen.resolutions[i];
            elements.Add(new ChooseItemTemplate(text,
                () =>
                {
                    choosedResolution = resolution;
                }));
        }
        ChoosePopup popup = ScreenController.Instance.Show<ChoosePopup>(true);
        popup.Init(elements, string.Format("{0}x{1}", choosedResolution.width, choosedResolution.height),
            LocalizationProvider.GetString(StringKey.GRAPHICS_SETTINGS_SELECT_RESOLUTION));
        // The caption refreshes when the popup closes, after a choice may have changed
        // choosedResolution.
        popup.AddCloseActions(RefreshUI);
    }

    public void ApplySettings()
    {
        // Nothing happens when fullscreen and both dimensions match, for example 1920x1080
        // fullscreen chosen while already at 1920x1080 fullscreen.
        if (Screen.fullScreen == fullscreen.isOn && choosedResolution.height == currentResolution.height && currentResolution.width == choosedResolution.width)
        {
            return;
        }
        MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.GRAPHICS_SETTINGS_APPLY_CHANGES),
            LocalizationProvider.GetString(StringKey.GRAPHICS_SETTINGS_CHANGE_SETTINGS),
            () =>
            {
                Screen.SetResolution(choosedResolution.width, choosedResolution.height, fullscreen.isOn);
                // After resizing, the object named Parent is destroyed at once and the Main scene
                // is unloaded before the scene at build index 0 loads.
                DestroyImmediate(GameObject.Find("Parent"));
                SceneManager.UnloadScene("Main");
                SceneManager.LoadScene(0);
            },
            () => {});
    }
}
