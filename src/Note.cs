using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A note panel's fields, filled by CameraControls.assignNoteData.
/// </summary>
public class Note : MonoBehaviour
{
    public Text count;
    public Text date;
    public Text text;
    public Text footer;
    public Image border;
}
