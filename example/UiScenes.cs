/*
 * Builds the UI scenes from code and registers each builder with EngineLoop by name. The Ads scene
 * gets a single ShowAdAndLoadLevel object, and Outro builds nothing. Small helpers build every
 * object: ui places a RectTransform centred on a pixel position, image, text and button add
 * components on top of that, and note gathers a Note's fields. buildGameUI builds the canvas and
 * its objects first, then creates InGameUI and gives it references to them. buildMainMenu links
 * its buttons to GameServices.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builders of the UI scenes ("GameUI", "Ads", "MainMenu", "Outro"), standing in for their scene files.
/// UI is screen space on the 720 x 1280 screen: each object's position is its centre in pixels.
/// </summary>
public static class UiScenes
{
    public static void register()
    {
        EngineLoop.registerScene("GameUI", buildGameUI);
        EngineLoop.registerScene("Ads", () => new GameObject("Ads").AddComponent<ShowAdAndLoadLevel>());
        EngineLoop.registerScene("MainMenu", buildMainMenu);
        EngineLoop.registerScene("Outro", () => { });
    }

    /// <summary>A UI object under parent, centred at (x, y) with size (w, h).</summary>
    private static GameObject ui(string name, Transform parent, float x, float y, float w, float h)
    {
        GameObject gameObject = new GameObject(name);
        RectTransform rect = gameObject.AddComponent<RectTransform>();
        // Only the canvas is created without a parent, and it stays at the scene root.
        if (parent != null)
        {
            rect.SetParent(parent, false);
        }
        // Parenting keeps local values. Setting the world position afterwards places the centre at
        // the given pixels whatever the parent's position is. For example, a slot created at (60,
        // 90) under the canvas at (360, 640) ends up at (60, 90).
        rect.position = new Vector3(x, y, 0.0f);
        rect.sizeDelta = new Vector2(w, h);
        return gameObject;
    }

    /// <summary>
    /// By default images do not catch taps. Only the game slots, the buttons, the secret image and
    /// the toggle pass true.
    /// </summary>
    private static Image image(string name, Transform parent, float x, float y, float w, float h, bool raycastTarget = false)
    {
        Image result = ui(name, parent, x, y, w, h).AddComponent<Image>();
        result.raycastTarget = raycastTarget;
        return result;
    }

    private static Text text(string name, Transform parent, float x, float y, float w, float h)
    {
        Text result = ui(name, parent, x, y, w, h).AddComponent<Text>();
        // Text never catches taps, so taps pass through to whatever lies below it.
        result.raycastTarget = false;
        return result;
    }

    private static GameObject button(string name, Transform parent, float x, float y, float w, float h)
    {
        // A button is an image that catches taps, with a Button component added to it.
        GameObject result = image(name, parent, x, y, w, h, true).gameObject;
        result.AddComponent<Button>();
        return result;
    }

    /// <summary>Adds a Note to host with its border and text fields as children.</summary>
    private static Note note(string name, GameObject host)
    {
        Note result = host.AddComponent<Note>();
        // These positions are screen pixels, not offsets from host. Because of that, a Note's
        // fields sit at the same screen spots wherever its host is placed.
        result.border = image(name + "Border", host.transform, 360, 640, 600, 800);
        result.count = text(name + "Count", host.transform, 560, 1000, 120, 60);
        result.date = text(name + "Date", host.transform, 300, 1000, 400, 60);
        result.text = text(name + "Text", host.transform, 360, 640, 540, 600);
        result.footer = text(name + "Footer", host.transform, 360, 300, 540, 60);
        return result;
    }

    /// <summary>Canvas (full screen) and an event system; returns the canvas transform.</summary>
    private static Transform canvas()
    {
        // Each canvas scene creates its own EventSystem.
        new GameObject("EventSystem").AddComponent<EventSystem>();
        // The canvas is centred at (360, 640) with a size of 720 x 1280, so it covers the whole
        // screen.
        GameObject canvasObject = ui("Canvas", null, 360, 640, 720, 1280);
        canvasObject.AddComponent<Canvas>();
        return canvasObject.transform;
    }

    private static void buildGameUI()
    {
        Transform root = canvas();
        GameObject gameplay = ui("gameplay", root, 360, 640, 720, 1280);
        gameplay.AddComponent<CanvasGroup>();
        Transform play = gameplay.transform;

        GameObject[] slots = new GameObject[6];
        GameObject[] slotsWalkthrough = new GameObject[6];
        for (int i = 0; i < 6; i++)
        {
            // Slot centres are 60 + i * 120, which gives 60, 180, up to 660. A width of 110 leaves
            // gaps of 10 px. Each walkthrough slot is created before the game slot at the same
            // place, so the game slot is drawn above it and catches the taps.
            slotsWalkthrough[i] = image("walkthroughSlot" + (i + 1), play, 60 + i * 120, 90, 110, 110).gameObject;
            slots[i] = image("slot" + (i + 1), play, 60 + i * 120, 90, 110, 110, true).gameObject;
        }
        GameObject back = button("back", play, 70, 1210, 100, 100);
        GameObject help = button("help", play, 650, 1210, 100, 100);
        // The glow is centred on the help button and is 40 px wider and taller, so it reaches 20
        // px past each edge.
        GameObject hintGlow = image("hintGlow", play, 650, 1210, 140, 140).gameObject;
        hintGlow.AddComponent<HelpGlow>();
        Image hintForHints = image("hintForHints", play, 520, 1100, 300, 80);
        Text levelName = text("levelName", play, 360, 1210, 200, 80);
        Image rotationHintX = image("rotationHintX", play, 360, 300, 200, 100);
        Image rotationHintY = image("rotationHintY", play, 360, 300, 100, 200);

        GameObject notesMenu = ui("notesMenu", root, 360, 640, 720, 1280);
        Note[] notes = new Note[3];
        for (int i = 0; i < 3; i++)
        {
            // The menu notes are centred at x 120, 360 and 600, each 220 px wide.
            notes[i] = note("menuNote" + (i + 1), ui("menuNote" + (i + 1), notesMenu.transform, 120 + i * 240, 640, 220, 400));
        }
        // The notes menu and the action camera frame are built and then hidden, so they start
        // inactive.
        notesMenu.SetActive(false);

        GameObject actionFrame = ui("actionCameraFrame", root, 360, 640, 720, 1280);
        actionFrame.AddComponent<CanvasGroup>();
        actionFrame.AddComponent<ActionCameraFrame>();
        actionFrame.SetActive(false);

        Image pointer = image("pointer", root, 360, 640, 80, 80);
        // An alpha of 0 makes the walkthrough pointer invisible until its colour changes.
        pointer.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        Image loadingEllipses = image("loadingEllipses", root, 360, 200, 200, 50);
        loadingEllipses.gameObject.SetActive(false);
        Image screenOverlay = image("screenOverlay", root, 360, 640, 720, 1280);
        Image screenOverlayEnding = image("screenOverlayEnding", root, 360, 640, 720, 1280);
        screenOverlayEnding.gameObject.SetActive(false);

        // The big note: a dark background fading in, the note's fields, and a full-screen button closing it.
        // InGameUI.Awake closes it, after the background's own Awake has run.
        GameObject notePanel = ui("notePanel", root, 360, 640, 720, 1280);
        Image background = image("noteBackground", notePanel.transform, 360, 640, 720, 1280);
        background.color = new Color(0.0f, 0.0f, 0.0f, 0.8f);
        background.gameObject.AddComponent<FadeInBackground>();
        Note panelNote = note("note", notePanel);
        // This full-screen button is created after the note's fields, so it sits above them and
        // takes every tap on the panel. A transparent colour keeps the note visible through it.
        GameObject noteButton = button("note", notePanel.transform, 360, 640, 720, 1280);
        noteButton.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

        // InGameUI is created only after every object it references exists, and each reference is
        // assigned right after AddComponent.
        InGameUI inGameUI = new GameObject("InGameUI").AddComponent<InGameUI>();
        inGameUI.levelNameConnector = levelName;
        inGameUI.notesMenuConnector = notes;
        inGameUI.noteConnector = panelNote;
        inGameUI.pointerConnector = pointer;
        inGameUI.screenOverlayConnector = screenOverlay;
        inGameUI.loadingEllipsesConnector = loadingEllipses;
        inGameUI.screenOverlayEndingConnector = screenOverlayEnding;
        inGameUI.noteOverlayBackgroundConnector = background.gameObject;
        inGameUI.actionCameraFrameConnector = actionFrame;
        inGameUI.canvasConnector = root.gameObject;
        inGameUI.slotsConnector = slots;
        inGameUI.slotsWalkthroughConnector = slotsWalkthrough;
        inGameUI.gameplayConnector = gameplay;
        inGameUI.noteButtonConnector = noteButton;
        inGameUI.backButtonConnector = back;
        inGameUI.helpButtonConnector = help;
        inGameUI.rotationHintXImageConnector = rotationHintX;
        inGameUI.rotationHintYImageConnector = rotationHintY;
        inGameUI.hintGlowConnector = hintGlow;
        inGameUI.hintForHintsConnector = hintForHints;
    }

    private static void buildMainMenu()
    {
        Transform root = canvas();
        // The secret image catches taps and carries EnterSecret. Its name lets a command reach it,
        // for example "hold secret 8".
        image("secret", root, 360, 1000, 300, 300, true).gameObject.AddComponent<EnterSecret>();
        GameObject toggle = image("toggle", root, 360, 300, 200, 100, true).gameObject;
        toggle.AddComponent<Toggle>();
        ColorToggleExt colors = toggle.AddComponent<ColorToggleExt>();
        // The toggle is half transparent normally and fully white while pressed.
        colors.NormalColor = new Color(1.0f, 1.0f, 1.0f, 0.5f);
        colors.PressedColor = Color.white;
        // The three sign-in and achievement buttons sit along y = 120, with centres at 120, 360
        // and 600.
        button("signIn", root, 120, 120, 200, 100).GetComponent<Button>().onClick.AddListener(GameServices.LoginGooglePlay);
        button("signOut", root, 360, 120, 200, 100).GetComponent<Button>().onClick.AddListener(GameServices.Logout);
        button("achievements", root, 600, 120, 200, 100).GetComponent<Button>().onClick.AddListener(GameServices.showAchievementsUi);
    }
}
