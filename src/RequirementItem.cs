/*
 * Shows one Requirement's title and description, lets it set the slider, then prints the slider as
 * value/max.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class            RequirementItem:MonoBehaviour 
{
    [SerializeField]
    TextMeshProUGUI title;
    [SerializeField]
    TextMeshProUGUI description;
    [SerializeField]
    TextMeshProUGUI value;
    [SerializeField]
    Slider slider;

	public	void	Init(Requirement requirement)
    {
        this.title.text = requirement.GetTitle();
        this.description.text = requirement.ToString();
        requirement.SetSliderValues(this.slider);
        // Reads the slider after the requirement has set it, so a building requirement shows "1/1"
        // or "0/1". The base Requirement leaves the slider as it was.
        this.value.text = string.Format("{0}/{1}", this.slider.value, this.slider.maxValue);
    }
}
