/*
 * Runs the first-pet choice: up to three pets from the initial-pet settings are placed in a 3D
 * scene loaded beside the main one, each with a selector showing its name and class. Awake starts
 * loading that scene and makes it active once it is loaded. Show lays the pets out, moves the main
 * camera to face them a frame later and hides the HUD. SelectPet marks one slot and reveals the
 * select button, and OnSelect hands that pet to the tutorial and closes. Close undoes Show and
 * Awake, bringing back the HUD, camera pose, hidden plot, main scene and light probes.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SelectInitialPetPanel : BasePanel
{
    /// <summary>
    /// Camera pose saved by MoveCamera and put back by Close.
    /// </summary>
    private Vector3 pos;
    private Quaternion rot;

    private float prevFieldOfView;
    public TextMeshProUGUI description;
    public TextMeshProUGUI[] names;
    public TextMeshProUGUI[] classes;
    public GameObject[] selectors;
    public GameObject petHighlighter;

    public Vector3[] petPostitons = new Vector3[]
    {
        new Vector3(-18.44f, 0.015f, -4.76f),
        new Vector3(-20.07f, 0.015f, -5.39f),
        new Vector3(-21.84f, 0.015f, -4.85f)
    };

    public Vector3 CameraPosition = new Vector3(-20.41f, 1.414f, -2.448f);
    public Vector3 CameraRotation = new Vector3(0, 166, 0);
    /// <summary>
    /// Light probes in use before the extra scene loaded; Close restores them.
    /// </summary>
    private LightProbes cachedLightMap;

    public Button selectButton;

    [SerializeField] private ParticleSystem buttonHightLightEffect;
    public Vector3 hightlightEffectOffset = new Vector3(0, -132, 0);
    private int selectedPetButtonNumber;

    public int SpotIdToDisable = 8;

    List<PetAnimatorController> petsAnimators = new List<PetAnimatorController>();
    protected override void Awake()
    {
        base.Awake();
        _isPopup = true;
        cachedLightMap = LightmapSettings.lightProbes;
        Application.LoadLevelAdditive("Fight 3c");
        StartCoroutine(ActivateFightScene());
        buttonHightLightEffect.Stop(true);
    }

    private IEnumerator ActivateFightScene()
    {
        // The additive load finishes on a later frame, so this polls once per frame before making
        // the scene active.
        while (!SceneManager.GetSceneByName("Fight 3c").isLoaded)
            yield return null;
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("Fight 3c"));
    }

    public override void Show()
    {
        description.text = "Select initial pet";
        DynamicShadowCamera.Instance.UpdateShadowForScene(BattleType.Raid);
        InitView(SettingsProvider.Instance.InitialPets);
        StartCoroutine(MoveCamera());
        selectButton.gameObject.SetActive(false);
        base.Show();
        StartCoroutine(HideHudBackground());
    }

    IEnumerator HideHudBackground()
    {
        yield return null;
        var hud = ScreenController.Instance.GetPanel<HUDPanel>();
        hud.ShowBackground = false;
        hud.gameObject.SetActive(false);
    }

    public void InitView(List<int> pets)
    {
        if (pets.Count <= 0)
        {
            Logger.Log(LogMode.Error, LoggerLogType.Settings, "No initial pets");
            return;
        }
        if (pets.Count > 3)
        {
            Logger.Log(LogMode.Error, LoggerLogType.Settings, "Incorrect amount of  initial pets");
        }
        // There are three slots and three positions, so a list of five pets shows only its first
        // three after the error is logged.
        int amount = Mathf.Clamp(pets.Count, 0, 3);

        for (int i = 0; i < selectors.Length; i++)
        {
            selectors[i].SetActive(false);
        }

        for (int i = 0; i < amount; i++)
        {
            GameObject go = SettingsProvider.Instance.Pets[pets[i]].Pet3D;
            var animator = go.GetComponentInChildren<PetAnimatorController>();
            // Random.Range with ints excludes the upper bound, so the idle value is 2 to 6.
            animator.StartIdleLoop(Random.Range(2, 7));
            petsAnimators.Add(animator);
            go.transform.position = petPostitons[i];
            go.transform.rotation = Quaternion.identity;
            go.transform.localScale = Vector3.one * 2; // let it be big for popup panel 
            selectors[i].SetActive(true);
            names[i].text = SettingsProvider.Instance.Pets[pets[i]].Name;
            classes[i].text = SettingsProvider.Instance.Pets[pets[i]].PetClass.ClassName;
            // true keeps the pet's world position while it moves under the panel.
            go.transform.SetParent(transform, true);
        }
    }

    public void SelectPet(int id)
    {
        // id is a slot index from 0 to 2, used for selectors and petsAnimators alike; OnSelect
        // maps it back to a pet id through the initial-pet list.
        selectedPetButtonNumber = id;
        selectButton.gameObject.SetActive(true);
        buttonHightLightEffect.transform.parent = selectors[id].transform;
        buttonHightLightEffect.transform.localPosition = hightlightEffectOffset;
        buttonHightLightEffect.Play(true);

        // Every pet drops back to a plain idle first, so only the chosen one plays the win
        // animation.
        foreach (var item in petsAnimators)
        {
            item.StartIdle(1);
        }

        petsAnimators[id].StopIdleLoop();
        petsAnimators[id].StartWin();
        // false makes the highlighter take its local transform relative to the chosen pet, so it
        // sits just above that pet's origin.
        petHighlighter.transform.SetParent(petsAnimators[id].transform, false);
        petHighlighter.transform.localScale = Vector3.one;
        petHighlighter.transform.localPosition = new Vector3(0, 0.01f, 0);
    }

    public void OnSelect()
    {
        TutorialManager.Instance.SetSelectedPet(SettingsProvider.Instance.InitialPets[selectedPetButtonNumber]);
        Close();
    }

    private IEnumerator MoveCamera()
    {
        // Waits one frame before saving the camera pose, so Close restores the pose from that
        // frame.
        yield return null;
        pos = MainCameraController.Instance.camTransform.position;
        rot = MainCameraController.Instance.camTransform.rotation;
        MainCameraController.Instance.camTransform.position = CameraPosition;
        MainCameraController.Instance.camTransform.rotation = Quaternion.Euler(CameraRotation);
        // The plot at SpotIdToDisable, 8 unless set in the Inspector, stays hidden while the pets
        // are shown.
        City.Instance.Spots[SpotIdToDisable].gameObject.SetActive(false);
    }

    public override void Close()
    {
        ScreenController.Instance.GetPanel<HUDPanel>().gameObject.SetActive(true);
        MainCameraController.Instance.camTransform.position = pos;
        MainCameraController.Instance.camTransform.rotation = rot;
        City.Instance.Spots[SpotIdToDisable].gameObject.SetActive(true);
        SceneManager.UnloadScene("Fight 3c");
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("Main"));
        LightmapSettings.lightProbes = cachedLightMap;
        base.Close();
    }
}
