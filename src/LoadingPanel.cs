/*
 * Drives a loading screen: a progress bar that eases toward a target value, a status label, a
 * version label, a one-time clearing of saved preferences, a grid of connection buttons and a
 * confirm panel used for update or connection-error prompts. SetProgress only moves the target,
 * and Update advances the shown value toward it each frame, so both must run for the bar to move.
 * ShowConnectionError sets the flag that makes the confirm button quit instead of opening the
 * update link first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoadingPanel : MonoBehaviour {
    /// <summary>
    /// PlayerPrefs key marking that the one-time wipe in Awake has already run.
    /// </summary>
    private const string WIPE = "WIPE";

    [SerializeField]
    private TMPro.TextMeshProUGUI version;

    [SerializeField]
    public TMPro.TextMeshProUGUI LoadingInfo;

    [SerializeField]
    private Slider loadingProgress;

    [SerializeField]
    public Image background;

    [SerializeField]
    private Transform grid;

    [SerializeField]
    private Sprite buttonsprite;

    [SerializeField]
    GameObject confirmPanel;

    [SerializeField]
    TMPro.TextMeshProUGUI confirmHeader;

    [SerializeField]
    TMPro.TextMeshProUGUI confirmDescription;

    [SerializeField]
    TMPro.TextMeshProUGUI buttonText;

    float currentProgress;
    float targetProgress;

    /// <summary>
    /// Set only by ShowConnectionError; it picks which branch OnButtonCkick takes.
    /// </summary>
    bool noInternetConnection;

    private void Awake() {
        version.text = string.Format("{0}", PublicVariables.ClientVersion);
        // DeleteAll runs before SetInt so the marker survives the wipe; on later launches the key
        // exists and saved prefs are kept.
        if (!PlayerPrefs.HasKey(WIPE)) {
            PlayerPrefs.DeleteAll();
            PlayerPrefs.SetInt(WIPE, 1);
        }
    }

    public void StartLoading(string loadingText) {
        // Resets the shown value and the target together so the bar does not ease down from a
        // previous run's position.
        loadingProgress.value = currentProgress = targetProgress = 0f;
        this.gameObject.SetActive(true);

        // Null or empty text falls back to the default label.
        if (!string.IsNullOrEmpty(loadingText)) {
            LoadingInfo.text = loadingText;
        } else {
            LoadingInfo.text = "Loading";
        }
    }

    public void ShowUpdateRequest() {
        confirmPanel.gameObject.SetActive(true);

        confirmHeader.text = "Compet Update";
        confirmDescription.text = "A new version of Compet is available for download.";
        buttonText.text = "Update";
    }

    public void OnButtonCkick() {
        if (noInternetConnection) {
            Application.Quit();
        } else {
            Application.OpenURL(SettingsProvider.Instance.LinksSettings.update_Url);
            Application.Quit();
        }
    }

    public void SetProgress(float endValue) {
        targetProgress = endValue;
        // The target never moves backwards and is capped at 1: with current at 0.4,
        // SetProgress(0.2) keeps 0.4 and SetProgress(1.5) becomes 1.
        if (targetProgress < currentProgress) {
            targetProgress = currentProgress;
        }
        if (targetProgress > 1f) {
            targetProgress = 1f;
        }
        // Near completion the bar jumps straight to 0.999 instead of easing the rest of the way.
        if (targetProgress > 0.999f) {
            currentProgress = 0.999f;
            loadingProgress.value = 0.999f;
        }
    }

    public void SelectConnection(Dictionary<string, ConnectionRecord> connections, Callbacks.EmptyCallback callback) {
        foreach (var item in connections) {
            var prefab = ResourcesManager.GetUIPrefab("Image");
            var go = Instantiate(prefab);
            // Passing false keeps the prefab's local position, rotation and scale under the grid
            // instead of preserving its world placement.
            go.transform.SetParent(grid, false);

            var component = go.GetComponent<ImageItem>();
            component.InitAll(buttonsprite, item.Key);

            // The record is fetched again by the clicked item's Text, so that Text must match a
            // dictionary key. The grid is hidden after one choice, and the callback is optional.
            component.Click += (ImageItem imageItem) => {
                ConnectionRecord r = connections[imageItem.Text];
                ConnectionSettings.ProcessConnectionSettings(r, imageItem.Text);
                grid.gameObject.SetActive(false);

                if (callback != null) {
                    callback();
                }
            };
        }
    }

    public void ShowConnectionError() {
        confirmPanel.gameObject.SetActive(true);

        confirmHeader.text = "No internet connection";
        confirmDescription.text = "No internet connection!";
        buttonText.text = "Quit";
        noInternetConnection = true;

        UnityEngine.Debug.LogError("no server ips json");
    }

    public void ShowControls(bool show) {
        LoadingInfo.gameObject.SetActive(show);
        loadingProgress.gameObject.SetActive(show);
    }

    void Update() {
        // Each frame closes deltaTime*5 of the remaining gap, about 8% at 60 frames per second, so
        // the bar approaches the target without exactly reaching it. Mathf.Lerp clamps the
        // fraction at 1 on very slow frames.
        currentProgress = Mathf.Lerp(currentProgress, targetProgress, Time.deltaTime * 5f);
        loadingProgress.value = currentProgress;
    }
}
