/*
 * Runs the drawing screen's sprite GUI. Start walks the SpriteGUIController hierarchy once and
 * binds widgets by name suffix. Each Update then takes the widget under the mouse on a button
 * press, splits its name into a type and a value, and dispatches on the type. Colour picks flow
 * through SelectColor or SelectRandomColor into ParseColor, which writes the marker colour or
 * eraser flag into the ContourAnalyzisSettings singleton. The shared fields color_wobble_active
 * and random_color_id_active decide which swatch Update grows toward ColorSizeSelected, and unlock
 * flags or a timestamp debounce the other buttons.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Beldero.Utils;
using Mage.Effects;

public class GUI_Reactions_New : MonoBehaviourSingleton<GUI_Reactions_New>
{
    /// <summary>
    /// Scale factor a selected colour swatch eases toward; unselected swatches ease back to 1.
    /// </summary>
    public float ColorSizeSelected = 1.3f;
    /// <summary>
    /// Easing rate per second: Update moves ExtraScale by clamp01(ColorSizeRate * deltaTime) of the
    /// remaining gap, so at 60 fps and a rate of 12 that is 0.2 of the gap per frame.
    /// </summary>
    public float ColorSizeRate = 12f;
    public float ArrowRefractoryTime;
    /// <summary>
    /// Time.time deadline shared by both arrows: a press at 10.0 with an ArrowRefractoryTime of 0.5
    /// blocks prev and next until Time.time passes 10.5.
    /// </summary>
    private float ArrowRefractoryTime_Next;
    public bool HideCheatButton = false; // if true - cheats button is not represented at all (not active, not visible, not exists)

    /// <summary>
    /// The camera widget, its collision mode as captured in Start so it can be restored after being
    /// set to None, and its optional first child, which is shown while the button is disabled.
    /// </summary>
    private SpriteGUIWidget screenshot_widget;
    private SpriteGUIWidget.CollisionModes screenshot_collision;
    private GameObject screenshot_widget_off;

    /// <summary>
    /// color_wobbles holds every swatch whose name contains ":color=", sorted by name in Start;
    /// random_colors holds the candidates for a random pick, either hidden children of the random
    /// widget or, when there are none, the visible swatches.
    /// </summary>
    private List<WidgetWobbleReaction> color_wobbles = new List<WidgetWobbleReaction>();
    private List<GameObject> random_colors = new List<GameObject>();

    /// <summary>
    /// Rendered-frame number after which a pending random-colour reselection runs; -1 means nothing
    /// is pending.
    /// </summary>
    private int trigger_random_color_allowed = -1;

    public AudioClip Sound_Home;
    public AudioClip Sound_Photo;
    public AudioClip Sound_Replay;
    public AudioClip Sound_PrevNext;
    public AudioClip Sound_RandomColor;
    public AudioClip Sound_Color;
    public AudioClip Sound_Eraser;

    private Screenshotter screenshotter;
    private SceneFader scene_fader;
    /// <summary>
    /// Re-entry guards: __unlock_home blocks the home and arrow actions and __unlock_mode blocks
    /// drawing and dancing until a delayed coroutine sets them back to true.
    /// </summary>
    private bool __unlock_home = true;
    private bool __unlock_mode = true;

    /// <summary>
    /// Currently selected swatch, and the last selected swatch that is not the eraser, which Update
    /// reselects when a random colour is requested.
    /// </summary>
    private WidgetWobbleReaction color_wobble_active;
    private WidgetWobbleReaction last_selected_noneraser;
    /// <summary>
    /// random_color_id is the index into random_colors of the last random pick and stays set;
    /// random_color_id_active holds the same index only while that pick is shown, otherwise -1.
    /// </summary>
    private int random_color_id = -1;
    private int random_color_id_active = -1;

    public ParticleEmitter random_emitter;
    private WidgetSwirlReaction random_color_swirl;
    /// <summary>
    /// True when random_colors was filled from the ordinary swatches, so a random pick must not
    /// hide them and instead raises the pick in depth.
    /// </summary>
    private bool use_wobbles_as_random_colors;

    private WidgetWobbleReaction WobblePrev;
    private WidgetWobbleReaction WobbleNext;

    private GameObject ArrowPrev;
    private GameObject ArrowPrevOff;
    private GameObject ArrowNext;
    private GameObject ArrowNextOff;
    /// <summary>
    /// Acts only when the arrow has an off child: that child is shown when the arrow is disabled
    /// and the arrow's renderer is shown when it is enabled; arrows without a child are left as
    /// they are.
    /// </summary>
    private void SetArrowState(GameObject arrow, GameObject arrow_off, bool state, bool force = false)
    {
		if (arrow_off != null)
		{
            arrow_off.SetActive(!state);
            arrow.GetComponent<Renderer>().enabled = state;
		}
    }

    /// <summary>
    /// Plays the next arrow's wobble and sound from outside this object; it does not advance the
    /// sequence, which only the "next" case in Update does.
    /// </summary>
    public static void TriggerButton_Next()
    {
        if (Instance != null)
        {
            WidgetWobbleReaction wr_next = Instance.ArrowNext.GetComponent<WidgetWobbleReaction>();

            wr_next.TriggerReaction();

            ScenarioUtils.PlaySound(Instance.Sound_PrevNext, 1);
        }
    }

    /// <summary>
    /// Reads the hierarchy names once, so widgets added later are not bound; it also orders the
    /// swatches, fills the fallback random pool, sets the initial colour and arrow states, and
    /// looks up the screenshotter and fader.
    /// </summary>
    void Start()
    {
        ContourAnalyzisSettings cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;

        ObjectUtils.WalkHierarchy(MonoBehaviourSingleton<SpriteGUIController>.Instance.transform, delegate (Transform child)
        {
            string child_name = child.name;
            if (child_name.Contains(":color="))
            {
                // Children of the random widget that carry ":color=" become the random pool; they
                // start hidden and SelectRandomColor shows them one at a time.
                if (child_name.EndsWith("random"))
                {
                    random_color_swirl = child.GetComponent<WidgetSwirlReaction>();

                    foreach (Transform color_child in child)
                    {
                        if (!color_child.name.Contains(":color=")) continue;
                        color_child.gameObject.SetActive(false);
                        random_colors.Add(color_child.gameObject);
                    }
                }
                // The random widget itself also joins color_wobbles when it has a wobble, after
                // its children have been pooled.
                WidgetWobbleReaction wobble = child.GetComponent<WidgetWobbleReaction>();
                if (wobble != null)
                {
                    color_wobbles.Add(wobble);
                }
            }

            if (child_name.EndsWith(":prev"))
            {
                ArrowPrev = child.gameObject;
                // The first child, when present, is the disabled look that SetArrowState toggles.
                if (child.childCount != 0)
                {
                    ArrowPrevOff = child.GetChild(0).gameObject;
                }
                WobblePrev = ArrowPrev.GetComponent<WidgetWobbleReaction>();
            }

            if (child_name.EndsWith(":next"))
            {
                ArrowNext = child.gameObject;
                if (child.childCount != 0)
                {
                    ArrowNextOff = child.GetChild(0).gameObject;
                }
                WobbleNext = ArrowNext.GetComponent<WidgetWobbleReaction>();
            }

            if (child_name.EndsWith(":home"))
            {
                WidgetWobbleReaction wobble = child.GetComponent<WidgetWobbleReaction>();

            }
            if (child_name.EndsWith(":camera"))
            {
                screenshot_widget = child.GetComponent<SpriteGUIWidget>();
                // Keep the collision mode so SetScreenshotActive can restore it after disabling
                // the button with None.
                screenshot_collision = screenshot_widget.CollisionMode;
                if (child.childCount > 0)
                {
                    screenshot_widget_off = child.GetChild(0).gameObject;
                    WidgetWobbleReaction wobble = child.GetComponent<WidgetWobbleReaction>();
                    
                }
            }
            if (child_name.EndsWith(":cheat"))
            {
                WidgetWobbleReaction wobble = child.GetComponent<WidgetWobbleReaction>();

                // When HideCheatButton is set the cheat widget is disposed, so no "cheat" press
                // can reach Update.
                if(HideCheatButton)
                {
					ObjectUtils.Dispose(child);
                }
            }
        });

        //[!] Sorting by name
        color_wobbles.Sort(delegate (WidgetWobbleReaction wobble0, WidgetWobbleReaction wobble1)
        {
            // Name order fixes both the list order and the depth that UpdateColorWobblesZOrder
            // assigns; swatch names sorting as a, b, c get local z values of -1, -2 and -3.
            return string.Compare(wobble0.name, wobble1.name);
        });

        UpdateColorWobblesZOrder();

        // Without dedicated random children, the visible swatches serve as the random pool,
        // skipping the eraser and the random widget so that a random pick is a real colour.
        if (random_colors.Count == 0)
        {
            use_wobbles_as_random_colors = true;
            foreach (WidgetWobbleReaction wobble in color_wobbles)
            {
                if (wobble.name.EndsWith("eraser")) continue;
                if (wobble.name.EndsWith("random")) continue;
                random_colors.Add(wobble.gameObject);
            }
        }

        if (cas != null)
        {
            // Start with a fully transparent white marker (255,255,255 with alpha 0) and no sound.
            // Selecting the random widget next marks it active, but "random" leaves this colour in
            // place until the first random pick.
            ParseColor(":=255,255,255,0", false);
            if (random_color_swirl != null)
            {
                SelectColor(random_color_swirl.GetComponent<WidgetWobbleReaction>());
            }
        }

        // Both arrows start disabled; Update sets their real state every frame.
        SetArrowState(ArrowPrev, ArrowPrevOff, false, true);
        SetArrowState(ArrowNext, ArrowNextOff, false, true);

        // This still leaves the button disabled if an encoding is in progress.
        SetScreenshotActive(true);

        screenshotter = SceneObjects.FirstComponent<Screenshotter>(true);
        scene_fader = SceneObjects.FirstComponent<SceneFader>(true);
    }

    /// <summary>
    /// An enable request is ignored while a screenshot is still encoding, and the off child's
    /// renderer always takes the opposite state of the button's.
    /// </summary>
    void SetScreenshotActive(bool state)
    {
        if (screenshot_widget == null) return;
        state &= (Screenshotter.ScreenshotEncodingState == Screenshotter.EncodingState.inactive);
        if (state)
        {
            screenshot_widget.CollisionMode = screenshot_collision;
            screenshot_widget.GetComponent<Renderer>().enabled = true;
            if (screenshot_widget_off != null)
            {
                screenshot_widget_off.GetComponent<Renderer>().enabled = false;
            }
        }
        else
        {
            screenshot_widget.CollisionMode = SpriteGUIWidget.CollisionModes.None;
            screenshot_widget.GetComponent<Renderer>().enabled = false;
            if (screenshot_widget_off != null)
            {
                screenshot_widget_off.GetComponent<Renderer>().enabled = true;
            }
        }
    }

    /// <summary>
    /// Registering here routes the Escape message to the same home sequence as the home button;
    /// OnDestroy removes the listener.
    /// </summary>
    void Awake()
    {
        Messenger.AddListener("Esc_Button_Home", homeButton);
    }

    /// <summary>
    /// Same steps as the "home" case in Update: lock, stop the ScenarioPlayer, play the sound and
    /// fade out over 0.5 s. After 0.75 s it unloads unused assets, reopens the stamp UI if a
    /// listener exists and loads scene index 2, so a second press during those 0.75 s is ignored.
    /// </summary>
    void homeButton()
    {
        if (__unlock_home)
        {
            __unlock_home = false;
            ScenarioPlayer player = SceneObjects.FirstComponent<ScenarioPlayer>(false);
            if (player) player.enabled = false;

            ScenarioUtils.PlaySound(Sound_Home, 1);
            ScenarioStages.Stage_Draw.OnLevelWasLoaded();
            MgScreenFaderController.Run(MageAppFadingMode.OutContinued, 0.5f);
            StartCoroutine(MgCoroutineHelper.WaitThenCallback(0.75f, delegate ()
            {
                Resources.UnloadUnusedAssets();
                __unlock_home = true;
                // Broadcast only when a listener is registered for the stamp event.
                if (Messenger.eventTable.ContainsKey(AppState.EventTypes.cpStampAction))
                {
                    Messenger.Broadcast<CPStampAction, bool>(AppState.EventTypes.cpStampAction, CPStampAction.Show, true);
                }
                Application.LoadLevel(2);
            }));
        }
    }

    void OnDestroy()
    {
        if (Messenger.eventTable.ContainsKey("Esc_Button_Home"))
        {
            Messenger.RemoveListener("Esc_Button_Home", homeButton);
        }
    }

    void Update()
    {
        ContourAnalyzisSettings cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;

        // A random-colour request is delayed by frames: a flag seen at rendered frame 100 stores
        // 102, and this block runs once renderedFrameCount reaches 103. It reselects the last
        // non-eraser swatch and spins the swirl if that swatch is the random selector.
        if (trigger_random_color_allowed > 0 && Time.renderedFrameCount > trigger_random_color_allowed)
        {
            trigger_random_color_allowed = -1;
            SelectColor(last_selected_noneraser);
            if (random_selector_is_active)
            {
                random_color_swirl.TriggerReaction();
            }
        }
        if (ScenarioStages.Stage_Draw.trigger_random_color)
        {
            trigger_random_color_allowed = Time.renderedFrameCount + 2;
            ScenarioStages.Stage_Draw.trigger_random_color = false;
        }

        // Re-enable the camera button once the encoding that disabled it has finished.
        if (screenshot_widget != null && screenshot_widget.CollisionMode == SpriteGUIWidget.CollisionModes.None && Screenshotter.ScreenshotEncodingState == Screenshotter.EncodingState.inactive)
        {
            SetScreenshotActive(true);
        }

        if (random_emitter != null)
        {
            // Particles emit only while the swirl spins.
            random_emitter.emit = random_color_swirl.IsReacting;
        }

        bool is_transitionary = ScenarioStages.Stage_Draw.IsTransitionaryState;
        bool is_prev_possible = ScenarioStages.Stage_Draw.PrevIsPossible;
        bool is_next_possible = ScenarioStages.Stage_Draw.NextIsPossible;

        // Both arrows count as unavailable during a stage transition, and their wobbles are locked
        // whenever the arrow is unavailable.
        is_prev_possible &= !is_transitionary;
        is_next_possible &= !is_transitionary;
        SetArrowState(ArrowPrev, ArrowPrevOff, is_prev_possible);
        SetArrowState(ArrowNext, ArrowNextOff, is_next_possible);
        if (WobblePrev != null) WobblePrev.Locked = !is_prev_possible;
        if (WobbleNext != null) WobbleNext.Locked = !is_next_possible;

        MouseEmulator me = MonoBehaviourSingleton<MouseEmulator>.Instance;
        SpriteGUIWidget wum = MonoBehaviourSingleton<SpriteGUIController>.Instance.WidgetUnderMouse;
        if (wum != null && me.GetButtonDown(0))
        {
            string wum_name = wum.name;
            // Widget names encode the action: "x:color=255,0,0" gives type "color" and value
            // "255,0,0", while "x:next" gives type "next" and an empty value.
            string wum_wtype = SplitStr(ref wum_name, ":");
            string wum_wvalue = SplitStr(ref wum_wtype, "=");
            WidgetWobbleReaction wum_wobble = wum.GetComponent<WidgetWobbleReaction>();
            switch (wum_wtype)
            {
                case "color":
                    {
                        // Colour presses are ignored without a ContourAnalyzisSettings instance,
                        // which ParseColor writes into.
                        if (cas != null)
                        {
                            SelectColor(wum_wobble);
                        }
                        break;
                    }
                case "home":
                    if (__unlock_home)
                    {
                        __unlock_home = false;
                        ScenarioPlayer player = SceneObjects.FirstComponent<ScenarioPlayer>(false);
                        if (player) player.enabled = false;

                        ScenarioUtils.PlaySound(Sound_Home, 1);
                        ScenarioStages.Stage_Draw.OnLevelWasLoaded();
                        MgScreenFaderController.Run(MageAppFadingMode.OutContinued, 0.5f);
                        StartCoroutine(MgCoroutineHelper.WaitThenCallback(0.75f, delegate ()
                        {
                            Resources.UnloadUnusedAssets();
                            __unlock_home = true;
                            if (Messenger.eventTable.ContainsKey(AppState.EventTypes.cpStampAction))
                            {
                                Messenger.Broadcast<CPStampAction, bool>(AppState.EventTypes.cpStampAction, CPStampAction.Show, true);
                            }
                            Application.LoadLevel(2);
                        }));
                    }
                    break;
                case "camera":
                    // Only one capture runs at a time: the button is disabled right after
                    // GrabFrame and re-enabled by the check above once encoding is inactive. The
                    // "[t]" scenario variable is reset to "0" first when it exists.
                    if (screenshotter != null && Screenshotter.ScreenshotEncodingState == Screenshotter.EncodingState.inactive)
                    {
                        if (ScenarioPlayer.global_vars.ContainsKey("[t]")) ScenarioPlayer.SetVar("[t]", "0");
                        
                        ScenarioUtils.PlaySound(Sound_Photo, 1);
                        screenshotter.GrabFrame("Screenshots/", true);

                        SetScreenshotActive(false);
                    }
                    break;
                case "cheat":
                    if (cas != null)
                    {
                        // Calls AutoWin on every enabled, living ContourDrawable found, then
                        // zeroes the zone fade duration and the delay before accept.
                        foreach (ContourDrawable cd in SceneObjects.Components<ContourDrawable>(true))
                        {
                            if (!cd.enabled) continue;
                            if (!cd.IsLiving) continue;
                            cd.AutoWin();
                        }

                        cas.ZoneFadeDuration = 0;
                        cas.DelayBeforeAccept = 0;
                    }
                    break;
                case "prev":
                    // Accepted only when the arrow is available and the refractory deadline has
                    // passed; the arrow fade duration is applied before the sequence moves.
                    if (is_prev_possible && Time.time > ArrowRefractoryTime_Next)
                    {
                        ScenarioUtils.PlaySound(Sound_PrevNext, 1);
                        ArrowRefractoryTime_Next = Time.time + ArrowRefractoryTime;
                        cas.ZoneFadeDuration = cas.ZoneFadeDurationArrow;
                        ScenarioStages.Stage_Draw.PrevSequence();
                    }
                    break;
                case "next":
                    if (is_next_possible && Time.time > ArrowRefractoryTime_Next)
                    {
                        ScenarioUtils.PlaySound(Sound_PrevNext, 1);
                        ArrowRefractoryTime_Next = Time.time + ArrowRefractoryTime;
                        cas.ZoneFadeDuration = cas.ZoneFadeDurationArrow;
                        ScenarioStages.Stage_Draw.NextSequence();
                    }
                    break;
                case "drawing":
                    // Drawing and dancing share __unlock_mode, so a press of either blocks both
                    // for 2 s.
                    if (__unlock_mode)
                    {
                        __unlock_mode = false;
                        StartCoroutine(MgCoroutineHelper.WaitThenCallback(2f, delegate ()
                        {
                            __unlock_mode = true;
                        }));
                        ScenarioUtils.PlaySound(Sound_Replay, 1);
                        ChooseScriptMini.TapDrawing = true;
                    }
                    break;
                case "dancing":
                    if (__unlock_mode)
                    {
                        __unlock_mode = false;
                        StartCoroutine(MgCoroutineHelper.WaitThenCallback(2f, delegate ()
                        {
                            __unlock_mode = true;
                        }));
                        ScenarioUtils.PlaySound(Sound_Replay, 1);
                        ChooseScriptMini.TapDancing = true;
                    }
                    break;
                case "arrow":
                    // Shares __unlock_home with the home button, so an arrow press also blocks
                    // home for 2 s.
                    if (__unlock_home)
                    {
                        __unlock_home = false;
                        StartCoroutine(MgCoroutineHelper.WaitThenCallback(2f, delegate ()
                        {
                            __unlock_home = true;
                        }));
                        ScenarioUtils.PlaySound(Sound_Home, 1);
                    }
                    break;
            }
        }

        if (cas != null)
        {
            if(random_color_swirl != null)
            {
                // ReactionEnded is true for the single frame in which the swirl stops, and that
                // frame triggers a new random pick; while the swirl spins, the shown random colour
                // is hidden.
                if (random_color_swirl.ReactionEnded)
                {
                    SelectRandomColor();
                }
                else if (random_color_swirl.IsReacting)
                {
                    UnselectRandomColor();
                }
            }
            else
            {
                // Without a swirl widget there is no random selection, so random state is cleared
                // every frame.
                UnselectRandomColor();
            }

            float iDT = Mathf.Min(Time.deltaTime, Time.maximumDeltaTime);
            // Index into random_colors that should also grow: the active random pick when the
            // random widget is selected, index 0 when nothing is selected, and -1 when another
            // swatch is selected.
            int active_random_color_id = random_color_id_active;
            if (color_wobble_active == null)
            {
                active_random_color_id = 0;
            }
            else if (!color_wobble_active.name.EndsWith("random"))
            {
                active_random_color_id = -1;
            }

            foreach (WidgetWobbleReaction wobble in color_wobbles)
            {
                bool is_active = (wobble == color_wobble_active);
                // When the wobbles serve as the random pool, the swatch picked at random grows as
                // well as the random widget itself.
                is_active |= active_random_color_id >= 0 && wobble.gameObject == random_colors[active_random_color_id];

                float target_scale = is_active ? ColorSizeSelected : 1f;
                float t = Mathf.Clamp01(ColorSizeRate * iDT);

                wobble.ExtraScale = Vector2.Lerp(wobble.ExtraScale, Vector2.one * target_scale, t);
            }
        }
    }

    /// <summary>
    /// True only when the selected swatch is the random swirl widget.
    /// </summary>
    bool random_selector_is_active
    {
        get
        {
            if(color_wobble_active == null || random_color_swirl == null) return false;
            return color_wobble_active.gameObject == random_color_swirl.gameObject;
        }
    }

    bool random_color_visible = false;
    /// <summary>
    /// Always clears the active index. It hides the dedicated random children only if a pick was
    /// made and is still shown; swatches used as the pool stay visible.
    /// </summary>
    void UnselectRandomColor()
    {
        random_color_id_active = -1;

        if (random_color_id < 0) return;
        if (!random_color_visible) return;

        if (!use_wobbles_as_random_colors)
        {
            for (int i = 0; i < random_colors.Count; ++i)
            {
                random_colors[i].SetActive(false);
            }
        }
        random_color_visible = false;
    }

    bool[] random_color_used;
    /// <summary>
    /// Picks uniformly among the colours not yet used in this round, so every colour appears once
    /// before any repeats. When all are used, the flags are cleared except for the last pick, which
    /// keeps the same colour from coming twice in a row.
    /// </summary>
    void SelectRandomColor()
    {
        if (random_colors.Count == 0) return;
        if(!random_selector_is_active) return;

        UnselectRandomColor();

        int numColors = random_colors.Count;

        if (random_color_used == null)
            random_color_used = new bool[numColors];

        int numBlock = 0;
        for (int i = 0; i < numColors; i++)
        {
            if (random_color_used[i]) ++numBlock;
        }
        if(numBlock == numColors)
        {
            for (int i = 0; i < numColors; i++)
            {
                random_color_used[i] = false;
            }

            random_color_used[random_color_id] = true;
            numBlock = 1;
        }

        int numUnused = numColors - numBlock;
        int new_id = 0;

        // The integer Random.Range excludes its upper bound, so rand_id counts from 0 to
        // numUnused-1 through the unused slots. With used flags F,T,F,F and rand_id 1, the loop
        // passes index 0, skips index 1 and picks index 2.
        int rand_id = UnityEngine.Random.Range(0, numUnused);
        for(int i = 0; i < numColors; i++)
        {
            if (random_color_used[i]) continue;
            if(rand_id == 0)
            {
                new_id = i;
                break;
            }
            rand_id--;
        }
        
        random_color_used[new_id] = true;

        random_colors[new_id].SetActive(true);
        random_color_visible = true;

        random_color_id = new_id;
        random_color_id_active = new_id;

        ParseColor(random_colors[new_id].name);

        // When the pool is the visible swatches, the pick is raised in depth above the others,
        // like a manual selection.
        if (use_wobbles_as_random_colors)
        {
            UpdateColorWobblesZOrder();
            SetColorWobbleZOrder(random_colors[new_id].transform, color_wobbles.Count + 1);
        }

        ScenarioUtils.PlaySound(Sound_RandomColor, 0.5f);
    }

    void SetColorWobbleZOrder(WidgetWobbleReaction color_wobble, int z)
    {
        SetColorWobbleZOrder(color_wobble.transform, z);
    }
    /// <summary>
    /// Depth is written as negative z: a z of 3 sets the local z to -3.
    /// </summary>
    void SetColorWobbleZOrder(Transform tfm, int z)
    {
        Vector3 lp = tfm.localPosition;
        lp.z = -z;
        tfm.localPosition = lp;
    }

    /// <summary>
    /// Gives swatch i the depth i+1 in name order, restoring the base order before one swatch is
    /// raised to Count+1.
    /// </summary>
    void UpdateColorWobblesZOrder()
    {
        for (int i = 0; i < color_wobbles.Count; ++i)
        {
            SetColorWobbleZOrder(color_wobbles[i], i + 1);
        }
    }

    /// <summary>
    /// Raises the swatch above all others, makes it active and applies its colour; a null argument
    /// does nothing. Choosing the eraser keeps last_selected_noneraser, and choosing anything other
    /// than the random widget hides the random pick.
    /// </summary>
    void SelectColor(WidgetWobbleReaction color_wobble)
    {
        if (color_wobble == null) return;

        UpdateColorWobblesZOrder();
        SetColorWobbleZOrder(color_wobble, color_wobbles.Count + 1);

        color_wobble_active = color_wobble;
        ParseColor(color_wobble.name);

        if (!color_wobble.name.EndsWith("eraser"))
        {
            last_selected_noneraser = color_wobble;
        }

        if (!color_wobble.name.EndsWith("random"))
        {
            UnselectRandomColor();
        }
    }

    /// <summary>
    /// Counts consecutive eraser selections; choosing a colour or the random widget resets it to 0.
    /// </summary>
    int eraser_select_counter = 0;
    void ParseColor(string name, bool play_sound = true)
    {
        ContourAnalyzisSettings cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
        if (cas == null) return;

        // The value after "=" decides: "random" clears the eraser flag but keeps the current
        // colour, "eraser" sets the flag, and anything else is read as comma-separated byte
        // values.
        string wtype = SplitStr(ref name, ":");
        string wvalue = SplitStr(ref wtype, "=");

        if (wvalue == "random")
        {
            eraser_select_counter = 0;
            cas.MarkerIsEraser = false;
        }
        else if (wvalue == "eraser")
        {
            eraser_select_counter++;

            cas.MarkerIsEraser = true;
            if (play_sound)
            {
                ScenarioUtils.PlaySound(Sound_Eraser, 1);
            }
        }
        else
        {
            eraser_select_counter = 0;
            string[] rgba = wvalue.Split(',');
            int r = int.Parse(rgba[0]);
            int g = int.Parse(rgba[1]);
            int b = int.Parse(rgba[2]);
            // Alpha defaults to 255 when only three parts are given, so "0,128,255" gives an
            // opaque colour; int.Parse throws on a part that is not a number.
            int a = rgba.Length > 3 ? int.Parse(rgba[3]) : 255;
            cas.MarkerColor = new Color32((byte)r, (byte)g, (byte)b, (byte)a);
            cas.MarkerIsEraser = false;
            if (play_sound)
            {
                ScenarioUtils.PlaySound(Sound_Color, 1);
            }
        }
    }

    /// <summary>
    /// Splits ws at the first sep, returns the text after it and leaves the text before it in ws;
    /// "a:b=c" with ":" returns "b=c" and leaves "a". If sep is absent it returns an empty string
    /// and leaves ws unchanged.
    /// </summary>
    string SplitStr(ref string ws, string sep)
    {
        int idx = ws.IndexOf(sep);
        if (idx < 0) return string.Empty;
        string res = ws.Substring(idx + sep.Length);
        ws = ws.Substring(0, idx);
        return res;
    }
}
