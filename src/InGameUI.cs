/*
 * Copies the scene-assigned connector fields into static fields on Awake, so other code can reach
 * the UI without holding this component, then hooks the buttons to static handlers. Each Awake
 * overwrites the statics, so they hold the last awakened instance's objects and stay null until
 * Awake has run. The note panel is shown and hidden only by activating or deactivating its game
 * object.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "GameUI" scene's script: publishes the UI objects CameraControls reads and wires the back,
/// help and note buttons. The note panel starts closed.
/// </summary>
public class InGameUI : MonoBehaviour
{
    /// <summary>
    /// Connectors are assigned in the scene and read only in Awake; each feeds the static field of
    /// the same name without the suffix.
    /// </summary>
    public Text levelNameConnector;
    public Note[] notesMenuConnector;
    public Note noteConnector;
    public Image pointerConnector;
    public Camera uiCameraConnector;
    public Image screenOverlayConnector;
    public Image loadingEllipsesConnector;
    public Image screenOverlayEndingConnector;
    public GameObject noteOverlayBackgroundConnector;
    public GameObject actionCameraFrameConnector;
    public GameObject canvasConnector;
    public GameObject[] slotsConnector;
    public GameObject[] slotsWalkthroughConnector;
    public GameObject gameplayConnector;
    public GameObject noteButtonConnector;
    public GameObject backButtonConnector;
    public GameObject helpButtonConnector;
    public Image rotationHintXImageConnector;
    public Image rotationHintYImageConnector;
    public GameObject hintGlowConnector;
    public Image hintForHintsConnector;

    public static Text levelName;
    /// <summary>The three note panels of the notes menu.</summary>
    public static Note[] notesMenu;
    /// <summary>The big note panel opened by noteOpen; open while its object is active.</summary>
    public static Note note;
    public static Image pointer;
    public static Camera uiCamera;
    public static Image screenOverlay;
    public static Image loadingEllipses;
    public static Image screenOverlayEnding;
    public static GameObject noteOverlayBackground;
    public static GameObject actionCameraFrame;
    public static GameObject canvas;
    public static GameObject[] slots;
    public static GameObject[] slotsWalkthrough;
    public static GameObject gameplay;
    public static GameObject noteButton;
    public static GameObject backButton;
    public static GameObject helpButton;
    public static Image rotationHintXImage;
    public static Image rotationHintYImage;
    public static GameObject hintGlow;
    public static Image hintForHints;
    /// <summary>True while a menu covers the game; hides the item camera.</summary>
    public static bool menuActive = false;
    /// <summary>Help button presses; the hint glow stops after five.</summary>
    public static int helpClicked = 0;

    void Awake()
    {
        // The static copies must come before the listener wiring below, because that wiring reads
        // backButton, helpButton, noteButton and note from these statics, so those four connectors
        // must be set in the scene.
        levelName = levelNameConnector;
        notesMenu = notesMenuConnector;
        note = noteConnector;
        pointer = pointerConnector;
        uiCamera = uiCameraConnector;
        screenOverlay = screenOverlayConnector;
        loadingEllipses = loadingEllipsesConnector;
        screenOverlayEnding = screenOverlayEndingConnector;
        noteOverlayBackground = noteOverlayBackgroundConnector;
        actionCameraFrame = actionCameraFrameConnector;
        canvas = canvasConnector;
        slots = slotsConnector;
        slotsWalkthrough = slotsWalkthroughConnector;
        gameplay = gameplayConnector;
        noteButton = noteButtonConnector;
        backButton = backButtonConnector;
        helpButton = helpButtonConnector;
        rotationHintXImage = rotationHintXImageConnector;
        rotationHintYImage = rotationHintYImageConnector;
        hintGlow = hintGlowConnector;
        hintForHints = hintForHintsConnector;

        // Handlers are static, so a click acts on the shared state of CameraControls and this
        // class rather than on this instance.
        backButton.GetComponent<Button>().onClick.AddListener(CameraControls.back);
        helpButton.GetComponent<Button>().onClick.AddListener(helpPressed);
        noteButton.GetComponent<Button>().onClick.AddListener(noteClose);
        // Deactivating here makes the panel start closed whatever its active state in the scene.
        note.gameObject.SetActive(false);
    }

    /// <summary>Shows the big note panel.</summary>
    public static void noteOpen()
    {
        note.gameObject.SetActive(true);
    }

    private static void noteClose()
    {
        note.gameObject.SetActive(false);
    }

    private static void helpPressed()
    {
        // Counted before the walkthrough starts, so anything reading helpClicked during
        // playWalkthrough already sees this press.
        helpClicked++;
        CameraControls.playWalkthrough();
    }
}
