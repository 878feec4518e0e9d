/*
 * Each time the object is enabled, fades the Image's alpha up from zero to the alpha it had at
 * Awake, at 6 per second; the static flag skips one fade.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeInBackground : MonoBehaviour {

	private Image targetImage;
	private Color originalColor;

	public static bool overrideDisableNextTransition = false;

	void Awake(){
		targetImage = GetComponent<Image>();
		originalColor = targetImage.color;
	}

	void OnEnable () {
		if(!overrideDisableNextTransition)
			targetImage.color = new Color(0, 0, 0, 0);
		// Cleared on every enable, so setting the flag affects only the next one.
		overrideDisableNextTransition = false;
	}

	void Update () {
		if(targetImage.color.a != originalColor.a) {
			targetImage.color = new Color(originalColor.r, originalColor.g, originalColor.b, Mathf.MoveTowards(targetImage.color.a, originalColor.a, Time.deltaTime * 6));
		}
	}
}
