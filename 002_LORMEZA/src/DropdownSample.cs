using UnityEngine;
using TMPro;

// This sample script demonstrates how to find the option that is selected in a TMP Dropdown component.
public class DropdownSample : MonoBehaviour
{
    [SerializeField] TMPro.TextMeshProUGUI text = default;
    [SerializeField] TMPro.TMP_Dropdown dropdownWithoutPlaceholder = default;
    [SerializeField] TMPro.TMP_Dropdown dropdownWithPlaceholder = default;

    public void OnButtonClick ()
    {
        // A value of -1 on the placeholder dropdown means nothing has been chosen, so an error is
        // shown.
        text.text = dropdownWithPlaceholder.value > -1 ? "Selected values:\n"+ dropdownWithoutPlaceholder.value.ToString() +" - "+ dropdownWithPlaceholder.value.ToString() : "Error: Please make a selection";
    }
}
