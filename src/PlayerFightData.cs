/*
 * One fighter's turn data: status string, pet, abilities, activeAblis numbers and rank icon.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerFightData
{
    public string status;
    public Pet pet;
    public List<BattleAbility> abils;
    public List<int> activeAblis;
    public Sprite rankIcon;

    public PlayerFightData(bool isPlayer)
    {

    }
}
