/*
 * Builds one level-up card by instantiating a pet state item prefab inside the holder and
 * stretching it to fill it. It then initializes the item in the gym state, forwards its clicks to
 * the caller's callback and shows one of two arrows depending on the id.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PetLevelUpCard : MonoBehaviour
{
    [SerializeField] private Transform petCardHolder;
    [SerializeField] private Image arrowFirst;
    [SerializeField] private Image arrowNotFirst;

    public void Init(Action<PetStateItem> callback, int id)
    {
        GameObject petPrefab = ResourcesManager.GetUIPrefab("PetStateItem");
        GameObject petCard = Instantiate(petPrefab);
        petCard.transform.SetParent(petCardHolder, false);

        PetStateItem petStateItem = petCard.GetComponent<PetStateItem>();
        RectTransform cardRectTransform = petCard.GetComponent<RectTransform>();
        cardRectTransform.localPosition = Vector3.zero;
        cardRectTransform.localScale = Vector3.one;
        // Anchors from (0,0) to (1,1) make the card stretch with the holder's size instead of
        // keeping a fixed size.
        cardRectTransform.anchorMin = new Vector2(0, 0);
        cardRectTransform.anchorMax = new Vector2(1, 1);

        petStateItem.Init(null, false, id, PetState.Gyming);
        petStateItem.Click += callback;

        // Only id 0 shows arrowFirst; every other id shows arrowNotFirst, so exactly one arrow is
        // visible.
        arrowFirst.gameObject.SetActive(id == 0);
        arrowNotFirst.gameObject.SetActive(id != 0);
    }
}
