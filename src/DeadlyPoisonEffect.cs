/*
 * Adds only an inspector-set color to the inherited battle effect behaviour.
 */
using UnityEngine;

public class DeadlyPoisonEffect : BaseBattleEffect
{
    [SerializeField]
    Color color;
}
