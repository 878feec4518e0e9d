/*
 * Makes the Image on this GameObject follow the Toggle on the same object: Start applies
 * NormalColor, then every frame Update picks PressedColor while the toggle is on and NormalColor
 * otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorToggleExt : MonoBehaviour
{
    public Color PressedColor;
    public Color NormalColor;

    private void Start()
    {
        var image = transform.gameObject.GetComponent<Image>();
        if(image != null)
        {
            image.color = NormalColor;
        }
    }

    void Update ()
    {
        var toggle = transform.gameObject.GetComponent<Toggle>();
        var image = transform.gameObject.GetComponent<Image>();

        // Nothing changes unless both components are present.
        if(toggle != null && image != null)
        {
            if(toggle.isOn)
            {
                image.color = PressedColor;
            }
            else
            {
                image.color = NormalColor;
            }
        }
    }
}
