/*
 * A touchable coin object. When a press on it is released, it asks the linked GoldMineBuilding to
 * collect its gold; it reports itself as a building touch.
 */
using UnityEngine;

public class GoldMineCoins : MonoBehaviour, ITouchable {
    [SerializeField]
    private GoldMineBuilding goldMineBuilding;

    #region ITouchable

    public void OnPress(bool isDown) {
        if (!isDown) {
            goldMineBuilding.CollectGolds();
        }
    }

    public TouchType TouchType {
        get { return TouchType.Building; }
    }

    #endregion
}
