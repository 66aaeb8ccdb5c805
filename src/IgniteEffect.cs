/*
 * Adds only an inspector-set color to the inherited battle effect behaviour.
 */
using UnityEngine;

public class IgniteEffect : BaseBattleEffect
{
    [SerializeField]
    Color color;
}
