/*
 * Controls one building spot in the city: it holds the spot's labels, slider and mesh root, swaps
 * the BaseBuilding shown there, and routes touches. Awake binds the BaseBuilding found under
 * meshRoot to this spotId. Start wires the labels into that building and subscribes to panel
 * events, which hide or restore the mesh and UI of completed buildings. ApllyBuilding chooses to
 * keep, replace or fall back to the empty-spot building, and UpdateBaseBuilding re-wires labels
 * and refreshes the view after each swap.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Display and control access to building spot
/// </summary>
public class Spot : MonoBehaviour, ITouchable
{
	[SerializeField]
	public GameObject titleGO;
	[SerializeField]
	public GameObject levelGO;
	[SerializeField]
	public Slider buildingSlider;
	[SerializeField]
	private TextMeshProUGUI titleText;
	[SerializeField]
	private TextMeshProUGUI levelText;
	[SerializeField]
	private TextMeshProUGUI timeText;
	[SerializeField]
	public int spotId;
	[SerializeField]
	private BaseBuilding spot;
	[SerializeField]
	private GameObject uiRoot;
	[SerializeField]
	private GameObject meshRoot;
	[SerializeField]
	public GameObject buildingMesh;
	[SerializeField]
	private BaseBuilding _baseBuilding;
	[SerializeField]
	private BoxCollider spotCollider;

	/// <summary>
	/// Created on the first StartConstructionEffect and reused afterwards; FinishConstruct does not
	/// null it, so later starts call ContinueConstruct.
	/// </summary>
	private Construction _construction;
	[HideInInspector]
	public BuildingAnimator buildingAnimator;

	public BaseBuilding BaseBuilding
	{
		get { return _baseBuilding;  }
	}

	public void Awake()
	{
		// Assumes meshRoot has a BaseBuilding child whose first child transform is the visible
		// mesh.
		_baseBuilding = meshRoot.GetComponentInChildren<BaseBuilding>();
		_baseBuilding.Building.spotId = spotId;
		_baseBuilding.SpotId = spotId;
		
		_baseBuilding.spotHolder = this;
		buildingMesh = _baseBuilding.transform.GetChild(0).gameObject;

		spotCollider = meshRoot.GetComponent<BoxCollider>();
	}

	public void Start()
	{
		UpdateBaseBuilding();
		OnDeselect();

		ScreenController.Instance.PanelAdded += OnPanelAdded;
		ScreenController.Instance.PanelClosed += OnPanelClosed;
	}

	public void SpotColliderState(Boolean state)
	{
		if (spotCollider != null)
		{
			spotCollider.enabled = state;
		}
	}

	private void OnPanelAdded(BasePanel panel)
	{
		// Popup panels leave the spot visible; only full panels hide it.
		if (panel.IsPopup)
		{
			return;
		}
		// Only a completed building whose mesh is currently shown is hidden, together with its UI.
		if (buildingMesh != null && buildingMesh.activeInHierarchy && _baseBuilding.Building.IsCompleted)
		{
			uiRoot.SetActive(false);
			buildingMesh.SetActive(false);
		}
	}

	private void OnPanelClosed(BasePanel panel)
	{
		// Restores only when the mesh's active state equals NeedCover: with NeedCover false a
		// hidden mesh is shown again, while with NeedCover true only an already active mesh
		// passes.
		if (buildingMesh != null && (buildingMesh.activeInHierarchy == ScreenController.Instance.NeedCover) && _baseBuilding.Building.IsCompleted)
		{
			buildingMesh.SetActive(true);
			uiRoot.SetActive(true);
		}
	}

	public void Clear()
	{
		titleGO.SetActive(false);
		levelGO.SetActive(false);
		buildingSlider.gameObject.SetActive(false);
		// The old building's id is removed from the city before the spot reverts to a fresh
		// Building(spotId).
		City.Instance.BaseBuildings.Remove(_baseBuilding.Building.id);
		spot.gameObject.SetActive(true);
		ApllyBuilding(new Building(spotId));
	}

	public void ApllyBuilding(Building building)
	{
		// Fast path: same id, same level, completed and level above 0 keeps the current 3D object
		// and only swaps its data, skipping UpdateBaseBuilding.
		if ((_baseBuilding != null) && (_baseBuilding.Building.id == building.id) && (_baseBuilding.Building.Level == building.Level) && (building.IsCompleted) && (building.Level > 0))
		{
			_baseBuilding.Building = building;
			_baseBuilding.Building.spotId = spotId;
			buildingAnimator = _baseBuilding.GetComponent<BuildingAnimator>();
			return;
		}
		if (_baseBuilding != null)
		{
			// On SpotBuilding, SelfDestroy is empty, so the serialized spot object survives being
			// replaced.
			_baseBuilding.SelfDestroy();
		}

		if ((_baseBuilding != null) && _baseBuilding.Building.id > 0)
		{
			// Detaches the shared title and time labels from the outgoing real building.
			_baseBuilding.titleText = _baseBuilding.timeText = null;
		}

		// A completed level-0 building means an empty spot, so the serialized spot building is
		// reused.
		if ((building.Level == 0) && (building.IsCompleted))
		{
			this._baseBuilding = spot;
			this.buildingMesh = _baseBuilding.transform.GetChild(0).gameObject;
            buildingMesh.SetActive(true);
			StopConstructionEffect();
			UpdateBaseBuilding();
			buildingAnimator = _baseBuilding.GetComponent<BuildingAnimator>();
			return;
		}

		BaseBuilding building3D = Init3D(building);
		_baseBuilding = building3D;
		_baseBuilding.Building = building;
		buildingAnimator = _baseBuilding.GetComponent<BuildingAnimator>();
		UpdateBaseBuilding();
	}

	public void StartConstructionEffect()
	{
		if (_construction == null)
		{
			_construction = ResourcesManager.GetBuildingConstructingPrefab(transform);
			if (_construction != null)
			{
				_construction.DoConstruct();
			}
		}
		else
		{
			_construction.ContinueConstruct();
		}
	}

	public void StopConstructionEffect()
	{
		if (_construction != null)
		{
			_construction.FinishConstruct();
		}
	}

	public void OnSelected()
	{
		_baseBuilding.IsSelected = true;
		titleGO.SetActive(true);
		levelGO.SetActive(_baseBuilding.ShowLevelLabel);
	}

	public void OnDeselect()
	{
		_baseBuilding.IsSelected = false;
		titleGO.SetActive(false);
		levelGO.SetActive(false);
		buildingSlider.gameObject.SetActive(_baseBuilding.HideSliderOnDeselect);
	}

	private void UpdateBaseBuilding()
	{
		_baseBuilding.spot = spot.gameObject;
		_baseBuilding.SpotId = spotId;
		_baseBuilding.spotHolder = this;
		_baseBuilding.titleText = titleText;
		_baseBuilding.levelText = levelText;
		_baseBuilding.timeText = timeText;
		_baseBuilding.Init();
		_baseBuilding.UpdateView();
		_baseBuilding.Reassign();
	}

	private BaseBuilding Init3D(Building building)
	{
		GameObject prefab = building.Building3D;
		// Passing false keeps the prefab's local position, rotation and scale relative to
		// meshRoot.
		prefab.transform.SetParent(meshRoot.transform, false);
		BaseBuilding building3D = prefab.GetComponent<BaseBuilding>();
		buildingMesh = building3D.transform.GetChild(0).gameObject;
		return building3D;
	}

	/// <summary>
	/// Callback for click
	/// </summary>
	/// <param name="isDown">if was pressed</param>
	public void OnPress(bool isDown)
	{
		// A non-negative MovableBuildingId means a move is pending; tapping the spot of that same
		// building just cancels the move.
		if (City.Instance.MovableBuildingId >= 0)
		{
			ScreenController.Instance.CloseAll();
			//moving building
			if (City.Instance.BaseBuildings[City.Instance.MovableBuildingId].spotId != spotId)
			{
				City.Instance.MoveBuilding(City.Instance.MovableBuildingId, spotId);
			}
			// Reset to -1 either way, so the next tap goes to the building again.
			City.Instance.MovableBuildingId = -1;
		}
		else
		{
			_baseBuilding.OnPress(isDown);
		}
	}

	public TouchType TouchType
	{
		get { return global::TouchType.Building; }
	}
}
