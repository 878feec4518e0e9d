using UnityEngine;
using UnityEngine.UI;

public class HelpGlow : MonoBehaviour {

    private float counter = 0;

    void Update () {
        // Measured in level time, as CameraControls sets the hint timestamp.
        // Zero until 30 seconds after it, then climbs to full in half a second.
        float iconAppearTimeAfterHintShown = Mathf.Clamp01((LevelTime.time - CameraControls.hintHintTimestamp) * 2 - 60f);
        // Fades out during the second before 90 seconds after the timestamp.
        float iconFadeOutTimeAfterAppear = 1 - Mathf.Clamp01(LevelTime.time - CameraControls.hintHintTimestamp - CameraControls.hintDurationMax + 1);
        // Pulse speed eases from 8 down to 3 in the 20 seconds after 60 seconds.
        float glowSpeed = Mathf.Lerp(8              //extra speed
            , 3, (LevelTime.time - CameraControls.hintHintTimestamp - CameraControls.hintDurationMin) * 0.05f);  //base speed

        counter += glowSpeed * Time.deltaTime;
        GetComponent<Image>().color = new Color(1, 1, 1, (Mathf.Sin(counter) * 0.5f + 0.5f) * iconAppearTimeAfterHintShown * iconFadeOutTimeAfterAppear * 0.85f);
    }
}
