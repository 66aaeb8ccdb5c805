/*
 * Turns a press held on an ability button for 0.25 s into a preview of that button's ability, and
 * hides the preview again when the pointer is released or the button is clicked.
 */
using UnityEngine;

[RequireComponent(typeof(BattleAbilityButton))]
public class FightCardHelper : MonoBehaviour
{
	private BattleAbilityButton button;
	private bool pressed;
	private bool cardShowed;
	private float timeSpend;
	private void Awake()
	{
		button = GetComponent<BattleAbilityButton> ();
        pressed = false;
		timeSpend = 0;
	}

	private void FixedUpdate()
	{
		if (pressed) {
			timeSpend += Time.deltaTime;
			// Time.deltaTime inside FixedUpdate is the fixed step, so with a 0.02 s step the card
			// appears on the 13th step.
			if (timeSpend >= 0.25f) {
                pressed = false;
                cardShowed = true;
                if (button.Ability != null) {
                    BattleController.Instance.panel.ShowAbility(button.Ability);
                }
			}
		}
	}


	public void OnPointerDown()
	{
        ProcessDown();
	}

	public void OnPointerEnter()
	{
        
	}

    private void ProcessDown() {
        timeSpend = 0;
        pressed = true;
    }

    public void OnPointerExit()
	{
        
	}
	

	public void OnPointerUp()
	{
        ProcessUp();
	}

    public void OnClick()
    {
        ProcessUp();
    }

    private void ProcessUp() {
        pressed = false;
		// Only hides a card that FixedUpdate showed; a short tap just cancels the timer.
		if (cardShowed) {
			BattleController.Instance.panel.HideAbility();
			cardShowed = false;
		}
    }
}
