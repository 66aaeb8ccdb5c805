/*
 * Sets up and clears the player and enemy pets of a battle view from TurnFightData. InitBattle
 * initialises both pets before either pet's abilities and sets the global shader float isMobile.
 * Clear clears both pets and sets isMobile back to 0.
 */
using UnityEngine;

public class BattleScene : MonoBehaviour 
{
    public BasePet PlayerPet;
    public BasePet EnemyPet;

    public Camera Camera;
    public BattlePanel panel;

    public void InitBattle(TurnFightData data, BattlePanel panel)
    {
        // Stored first because the pet inits read its player and enemy UI controllers.
        this.panel = panel;
        InitPlayerPet(data);
        InitEnemyPet(data);
        InitPlayerPetAbilities(data);
        InitEnemyPetAbilities(data);
        Shader.SetGlobalFloat("isMobile", 0);
	    Shader.SetGlobalFloat("isMobile", 1);
    }

    public void InitPlayerPet(TurnFightData data)
    {
        if (data.player.pet != null)
        {
            PlayerPet.Init(data.player.pet, this, panel.playerUIController);
        }
    }

    public void InitPlayerPetAbilities(TurnFightData data)
    {
        if (data.player.pet != null)
        {
            PlayerPet.InitAbilities(data.player.abils);
        }
    }
    
    public void InitEnemyPet(TurnFightData data)
    {
        // An enemy pet with a null or empty ID is not initialised.
        if (data.enemy.pet != null && !string.IsNullOrEmpty(data.enemy.pet.ID))
        {
            EnemyPet.Init(data.enemy.pet, this, panel.enemyUIController);
        }
    }

    public void InitEnemyPetAbilities(TurnFightData data)
    {
        if (data.enemy.pet != null)
        {
            EnemyPet.InitAbilities(data.enemy.abils);
        }
    }

    public void Clear()
    {
        PlayerPet.Clear();
        EnemyPet.Clear();
        Shader.SetGlobalFloat("isMobile", 0);
    }
}
