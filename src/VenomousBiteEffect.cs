/*
 * Adds only an inspector-set color to the inherited battle effect behaviour.
 */
using UnityEngine;
public class VenomousBiteEffect : BaseBattleEffect
{
    [SerializeField]
    Color color;
}
