/*
 * Lifts this object above a battle pet's head once a fight begins. Start subscribes to the battle
 * scene load. That handler subscribes to the fight's init event, and the init handler moves the
 * transform. OnDestroy removes both subscriptions.
 */
using UnityEngine;

public class OffsetPointByPetHeight : MonoBehaviour 
{
	[SerializeField]
	public PetType petType;

	public enum PetType { Player = 0, Enemy = 1};

	private void Start()
	{
		BattleController.Instance.BattleSceneWasLoadedEvent += BattleWasLoaded;
	}

	private void BattleWasLoaded()
	{
		if(BattleController.Instance.fight != null)
		{
			BattleController.Instance.fight.FightWasInitEvent += FightWasInit;
		}
	}

	private void FightWasInit()
	{
		var pet = petType == PetType.Enemy ? BattleController.Instance.scene.EnemyPet : BattleController.Instance.scene.PlayerPet;
		var pos = this.transform.position;
		// Keeps x and z and sets y to 1.2 times the head point's height, but never lower than 1.2.
		// A head at y 0.5 gives 0.6, so y becomes 1.2.
		pos.y = Mathf.Max(pet.GetCustobjectPosition(CastPosition.Head).position.y * 1.2f, 1.2f);
		this.transform.position = pos;
	}

	private void OnDestroy()
	{
		BattleController.Instance.BattleSceneWasLoadedEvent -= BattleWasLoaded;
		if(BattleController.Instance.fight != null)
		{
			BattleController.Instance.fight.FightWasInitEvent -= FightWasInit;
		}
	}
}
