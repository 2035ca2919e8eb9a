/*
 * Runs the cooking game screen. It stacks four display layers, loads the background, the Boffo
 * character, the workspace and four ingredient trays, and builds a horizontal paging scroll with
 * tap zones at each screen edge. Prepare creates the layers that Begin fills, so Prepare must run
 * first. Entering the Main state builds the screen UI, jumps the scroll to -1920, tweens it back
 * to 0, and enters the Dry station after 180 frames. Once scrolling settles, the workspace enters
 * the station for the current page. Stations report tool mode changes through OnToolModeChanged,
 * which swaps the home and back buttons, shows gesture hints and turns scrolling on or off.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Millipede.Core;
using TK421;

#endregion

namespace App1.Core
{
    public class GameScene : CookingAppNode
    {
        #region Constants

        /// <summary>
        /// Passed unchanged to all four tray constructors as their spacing argument.
        /// </summary>
        public const float ItemSpacing = 19f;
        /// <summary>
        /// Duration given to SinEaseOut for the intro scroll from -1920 back to 0, in whatever
        /// units that easing function uses.
        /// </summary>
        public const int AutoScrollDuration = 200;

        #endregion

        #region Fields

        /// <summary>
        /// Edge tap zones that page the scroll left or right. refreshScrollEnabled enables them
        /// exactly when ScrollBehaviour is enabled, and ShowTray makes them yield to an open tray's
        /// own scroll area.
        /// </summary>
        public TouchArea pageLeftTouchArea;
        public TouchArea pageRightTouchArea;

        #endregion

        #region Init

        public bool StationTouchEnabled = true;

        private DryTray dryTray;
        private WetTray wetTray;
        private DecorationTray saucesTray;
        private DecorationTray shakersTray;
        private DisplayObject gameScreen;
        private Button backButton;
        private Button homeButton;
        /// <summary>
        /// Button positions taken after the View offset is removed. The slide-in tweens return the
        /// buttons to these positions.
        /// </summary>
        private PointF backButtonInitPos;
        private PointF homeButtonInitPos;
        /// <summary>
        /// Gesture hint state: the coroutine running the sequence, the clip being shown and its
        /// fade tween. removeGestureSequence clears all three together.
        /// </summary>
        private Coroutine gestureRoutine;
        private AnimatedDisplayObject gestureClip;
        private Tween gestureTween;
        /// <summary>
        /// Set when the tool mode drops back to None while a hint is still playing, so the sequence
        /// starts fading without waiting for the clip to end. removeGestureSequence resets it to
        /// false.
        /// </summary>
        private bool gestureSkipToFade;
        private DisplayObject backgroundLayer;

        /// <summary>
        /// An extra veto on scrolling, set while the intro auto-scroll runs. refreshScrollEnabled
        /// combines it with the state and the tool mode.
        /// </summary>
        private bool scrollDisabled;

        private Tween scrollTween;
        private Tween homeButtonTween;
        private Tween backButtonTween;

        //Remember which tray was shown to allow it's state to be retained when switching between them.
        private List<TrayType> shownTrayReveal;

        public GameScene()
        {
        }

        /// <summary>
        /// Starts at the enum default None, so the first ChangeState(Main) call counts as a real
        /// change and runs the Main setup.
        /// </summary>
        public CookingAppState State { get; private set; }

        public ScrollBehaviour ScrollBehaviour { get; private set; }

        public WorkSpace WorkSpace { get; private set; }

        public Boffo Boffo { get; private set; }

        /// <summary>
        /// Background layer. Prepare adds the four layers to View in the order bottom, middle,
        /// upper, top.
        /// </summary>
        public DisplayObject LayerBottom { get; private set; }

        //station layer
        public DisplayObject LayerMiddle { get; private set; }

        //station overlay layer
        public DisplayObject LayerUpper { get; private set; }

        //screen layer
        public DisplayObject LayerTop { get; private set; }


        public override void Prepare()
        {
            base.Prepare();

            // Centres a 480x320 logical stage on the screen. For example, a logical size of
            // 568x320 gives View.X = (568 - 480) * 0.5 = 44 and View.Y = 0.
            View.X = (graphicsEngine.Screen.LogicalSize.Width - 480)*.5F;
            View.Y = (graphicsEngine.Screen.LogicalSize.Height - 320)*.5F;

            // Declares the template libraries and sounds this scene needs. Begin later loads
            // templates by name, and ChangeState plays the music loop.
            RequireLibrary("ui");
            RequireLibrary("workspace");
            RequireLibrary("char_boffo");

            RequireAudio("sfx.mixing.slow");
            RequireAudio("sfx.mixing.medium");
            RequireAudio("sfx.mixing.fast");
            RequireAudio("sfx.mixing.finger");
            RequireAudio("sfx.cooking.sizzle1");
            RequireAudio("sfx.cooking.sizzle2");
            RequireAudio("sfx.cooking.sizzle3");
            RequireAudio("sfx.cooking.sizzle4");
            RequireAudio("sfx.cooking.sizzle5");

            RequireAudio("music_loop_excited", "music");

            RequireSFXPrefix("sfx.");

            LayerBottom = new DisplayObject();
            LayerMiddle = new DisplayObject();
            LayerUpper = new DisplayObject();
            LayerTop = new DisplayObject();

            View.AddChild(LayerBottom);
            View.AddChild(LayerMiddle);
            View.AddChild(LayerUpper);
            View.AddChild(LayerTop);

            // Starts empty, so the first ShowTray for each tray type plays its full reveal.
            shownTrayReveal = new List<TrayType>();
        }

        public override void Begin()
        {
            var backgroundScene = graphicsEngine.LibraryManager.LoadFromTemplate("BackgroundScene");
            LayerBottom.AddChild(backgroundScene);
            // Keeps a handle to the named "backgroundLayer" child of the loaded background scene.
            backgroundLayer = backgroundScene["backgroundLayer"];

            var boffoScene = graphicsEngine.LibraryManager.LoadFromTemplate("BoffoScene");
            // Boffo is placed at the position of the "boffo" child in its template. It stays
            // OffStage until ChangeState(Main) calls DoIntro.
            var boffoStart = boffoScene["boffo"].Position;
            Boffo = new Boffo(boffoScene, boffoStart, this);
            Add(Boffo);
            Boffo.ChangeState(Boffo.BoffoState.OffStage);
            LayerMiddle.AddChild(Boffo.View);

            var workSpaceView = graphicsEngine.LibraryManager.LoadFromTemplate("WorkSpaceScene") as AnimatedDisplayObject;
            WorkSpace = new WorkSpace(this, workSpaceView);
            Add(WorkSpace);
            LayerMiddle.AddChild(WorkSpace.View);

            var dryTrayView = graphicsEngine.LibraryManager.LoadFromTemplate("DryTray") as AnimatedDisplayObject;
            var wetTrayView = graphicsEngine.LibraryManager.LoadFromTemplate("WetTray") as AnimatedDisplayObject;
            var saucesTrayView = graphicsEngine.LibraryManager.LoadFromTemplate("SaucesTray") as AnimatedDisplayObject;
            var shakersTrayView = graphicsEngine.LibraryManager.LoadFromTemplate("ShakersTray") as AnimatedDisplayObject;
            // Each tray clip's animations are stopped before the trays are built from them.
            dryTrayView.StopAll();
            wetTrayView.StopAll();
            saucesTrayView.StopAll();
            shakersTrayView.StopAll();
            // Sorts the dry tray's "item" children by X and takes the second one's Y as the shared
            // chosen-item height. The template therefore needs at least two items.
            var items = Tray.FindAndXSortChildren(dryTrayView, "item");
            // DryBottom is both the tray height and its distance above the screen bottom, so an
            // open tray sits at ScreenBottom - 60 and a hidden one at ScreenBottom + 5, just off
            // screen. All four trays share this geometry.
            const float DryBottom = 60;
            const float HiddenOffset = 22;
            var chosenItemY = items[1].Y;
            dryTray = new DryTray(this, dryTrayView, LayerUpper,
                new PointF(ScreenLeft, ScreenBottom - DryBottom),
                new PointF(ScreenLeft, ScreenBottom + 5),
                new SizeF(graphicsEngine.Screen.Width, DryBottom), HiddenOffset, ItemSpacing, chosenItemY);
            Add(dryTray);
            // Every tray starts hidden. ShowTray brings one in later.
            dryTray.ChangeState(Tray.TrayState.Hidden);
            LayerUpper.AddChild(dryTray.View);

            wetTray = new WetTray(this, wetTrayView, LayerUpper,
                new PointF(ScreenLeft, ScreenBottom - DryBottom),
                new PointF(ScreenLeft, ScreenBottom + 5),
                new SizeF(graphicsEngine.Screen.Width, DryBottom), HiddenOffset, ItemSpacing, chosenItemY);
            Add(wetTray);
            wetTray.ChangeState(Tray.TrayState.Hidden);
            LayerUpper.AddChild(wetTray.View);

            saucesTray = new DecorationTray(this, saucesTrayView, LayerUpper,
                new PointF(ScreenLeft, ScreenBottom - DryBottom),
                new PointF(ScreenLeft, ScreenBottom + 5),
                new SizeF(graphicsEngine.Screen.Width, DryBottom), HiddenOffset, ItemSpacing, chosenItemY);
            Add( saucesTray);
            saucesTray.ChangeState(Tray.TrayState.Hidden);
            LayerUpper.AddChild(saucesTray.View);

            shakersTray = new DecorationTray(this, shakersTrayView, LayerUpper,
                new PointF(ScreenLeft, ScreenBottom - DryBottom),
                new PointF(ScreenLeft, ScreenBottom + 5),
                new SizeF(graphicsEngine.Screen.Width, DryBottom), HiddenOffset, ItemSpacing, chosenItemY);
            Add(shakersTray);
            shakersTray.ChangeState(Tray.TrayState.Hidden);
            LayerUpper.AddChild(shakersTray.View);


            var scrollRect = new RectangleF(ScreenLeft, ScreenTop, graphicsEngine.Screen.Width,
                graphicsEngine.Screen.Height);
            // The scroll behaviour moves View itself, and its touch rectangle covers the whole
            // screen.
            ScrollBehaviour = new ScrollBehaviour(View, scrollRect);
            // The extent of 2400 is five times the 480 page width. The intro start of -1920 equals
            // four page widths, so the scroll runs in from the far end back to 0.
            ScrollBehaviour.SetExtent(new SizeF(2400, 0), new SizeF(480, 320));
            ScrollBehaviour.FlingLerp = 0.1f;
            ScrollBehaviour.FlingDistance = 120f;
            ScrollBehaviour.StretchScalar = 0.15f;
            ScrollBehaviour.PagingEnabled = true;
            // Starts disabled. refreshScrollEnabled is the only shown place that turns it on, and
            // it requires Main, no active tool mode and ScrollDisabled false.
            ScrollBehaviour.Enabled = false;
            ScrollBehaviour.OnScroll += onScroll;
            ScrollBehaviour.OnTouchMove += onScrollTouchMove;
            ScrollBehaviour.OnTouchUp += onScrollTouchUp;
            Add(ScrollBehaviour);

            // Each edge zone is half the space left beside the 400-wide station. A 568-wide screen
            // gives (568 - 400) / 2 = 84 per side, and a 480-wide screen gives 40.
            var edgeButtonSize = (graphicsEngine.Screen.Width - 400)/2; //400 is the station width
            var pageNextRect = new RectangleF(ScreenRight - edgeButtonSize, ScreenTop, edgeButtonSize,
                graphicsEngine.Screen.Height);
            pageRightTouchArea = AddTouchArea(workSpaceView, pageNextRect);
            // A right-edge tap does nothing if no station is active, a tool is in use or the
            // scroll is already on the last page. Otherwise it leaves the station before paging,
            // and onScroll enters the next station once the scroll settles.
            pageRightTouchArea.OnTouchUp += delegate(TouchArea touchArea)
            {
                if (WorkSpace.ActiveStation == null || WorkSpace.ActiveStation.ToolModeActive) return;
                if (ScrollBehaviour.CurrentPage < ScrollBehaviour.TotalPages - 1)
                {
                    WorkSpace.ExitActiveStation();
                    ScrollBehaviour.ScrollToPage(ScrollBehaviour.CurrentPage + 1);
                }
            };

            var pagePreviousRect = new RectangleF(ScreenLeft, ScreenTop, edgeButtonSize, graphicsEngine.Screen.Height);
            pageLeftTouchArea = AddTouchArea(workSpaceView, pagePreviousRect);
            pageLeftTouchArea.OnTouchUp += delegate(TouchArea touchArea)
            {
                // The left edge uses the same rules as the right edge, but it also ignores taps
                // while the user is dragging the scroll.
                if (WorkSpace.ActiveStation == null || ScrollBehaviour.UserScrolling || WorkSpace.ActiveStation.ToolModeActive) return;
                if (ScrollBehaviour.CurrentPage > 0)
                {
                    WorkSpace.ExitActiveStation();
                    ScrollBehaviour.ScrollToPage(ScrollBehaviour.CurrentPage - 1);
                }
            };

            // This call has to come last, because the Main setup uses ScrollBehaviour, the
            // workspace and both edge zones created above.
            ChangeState(CookingAppState.Main);
        }

        #endregion

        #region State

        public enum CookingAppState
        {
            None,
            Main
        }

        /// <summary>
        /// Does nothing when the requested state is already current. Otherwise it tears down the
        /// previous state before setting up the new one.
        /// </summary>
        public void ChangeState(CookingAppState state)
        {
            Logger.Verbose("GameScene.ChangeState", state.ToString());
            if (State != state)
            {
                cleanUpState(State);

                State = state;

                switch (State)
                {
                    case CookingAppState.Main:
                        audioEngine.Play("music_loop_excited", 0.5F);

                        // The screen UI sits in the top layer, a child of the offset View.
                        // Subtracting View.X and View.Y keeps each button at its template position
                        // on the physical screen. For example, with View.X = 44, a button at X 10
                        // becomes -34 and still shows at 10.
                        gameScreen = graphicsEngine.LibraryManager.LoadFromTemplate("GameScreen");
                        LayerTop.AddChild(gameScreen);

                        gameScreen["backButton"].Position = new PointF(gameScreen["backButton"].Position.X - View.X,
                            gameScreen["backButton"].Position.Y - View.Y);
                        backButton =
                            AddButton(gameScreen["backButton"],
                                delegate(Button b)
                                {
                                    BackButtonAction();
                                });
                        // The back button stays hidden and disabled until OnToolModeChanged
                        // reports a tool mode.
                        backButtonInitPos = gameScreen["backButton"].Position;
                        backButton.DisplayObject.Visible = false;
                        backButton.Enabled = false;

                        homeButton = AddButton(gameScreen["buttonHomeClip"],
                            delegate
                            {
                                homeButtonAction();
                            });
                        homeButton.DisplayObject.Position = new PointF(
                            homeButton.DisplayObject.Position.X - View.X,
                            homeButton.DisplayObject.Position.Y - View.Y);
                        homeButtonInitPos = homeButton.DisplayObject.Position;
                        // The home button slides in from off the left edge and is only enabled
                        // once the tween completes.
                        ShowHomeButton(true, true);

                        //Allow scrolling
                        ScrollBehaviour.Reset();
                        // Jumps the scroll to -1920 and tweens it back to 0 while scrolling is
                        // disabled. The first station is entered separately, after 180 frames.
                        ScrollBehaviour.Scroll = new PointF(-1920,
                            ScrollBehaviour.Scroll.Y);
                        AddCoroutine(delayEnteringFirstStation());
                        AutoScrollToStart(AutoScrollDuration);
                        refreshScrollEnabled();
                        // Plays Boffo's intro with an empty completion callback.
                        Boffo.DoIntro(delegate
                        {
                    
                        });
                        break;
                }
            }
        }

        /// <summary>
        /// Runs before State changes, with the state being left. It removes the game screen and the
        /// back button for Main and does nothing for None.
        /// </summary>
        private void cleanUpState(CookingAppState state)
        {
            switch (state)
            {
                case CookingAppState.Main:
                    if (gameScreen != null)
                    {
                        gameScreen.RemoveFromParent();
                        gameScreen = null;
                    }
                    if (backButton != null)
                    {
                        RemoveDisposable(backButton);
                        backButton = null;
                    }
                    break;
            }
        }

        #endregion

        #region Scrolling

        /// <summary>
        /// Every write recomputes scroll enablement immediately, so setting this flag takes effect
        /// at once.
        /// </summary>
        public bool ScrollDisabled
        {
            get { return scrollDisabled; }
            set
            {
                scrollDisabled = value;
                refreshScrollEnabled();
            }
        }

        /// <summary>
        /// Tweens this scene's ScrollX property to 0, with scrolling disabled for the whole tween.
        /// The completion callback clears the flag again. The delay is passed straight to Tween.
        /// </summary>
        public void AutoScrollToStart(int duration, int delay = 0)
        {
            ScrollDisabled = true;
            scrollTween = Tween(this, new { ScrollX = 0.0F }, EasingFuncs.SinEaseOut(duration), RepeatMode.None, delay, null, null, delegate
            {
                ScrollDisabled = false;
            });
        }

        private void removeScrollTween()
        {
            if (scrollTween != null)
            {
                TweenManager.CancelTween(scrollTween);
                scrollTween = null;
            }
        }


        /// <summary>
        /// Scrolling and both edge zones are on only in Main, with no workspace tool mode and
        /// ScrollDisabled false. This keeps page taps from firing while a tool is in use.
        /// </summary>
        public void refreshScrollEnabled()
        {
            ScrollBehaviour.Enabled = State == CookingAppState.Main && WorkSpace.ActiveToolMode == Station.ToolMode.None && !ScrollDisabled;
            pageLeftTouchArea.Enabled = ScrollBehaviour.Enabled;
            pageRightTouchArea.Enabled = ScrollBehaviour.Enabled;
        }

        /// <summary>
        /// Keeps the workspace's scroll parent in step with the scroll X. Once the scroll is
        /// neither dragged nor moving faster than 2, it enters the station for CurrentPage + 1. For
        /// example, page 0 maps to StationType value 1 and page 2 to value 3. This check runs on
        /// every scroll event.
        /// </summary>
        private void onScroll(ScrollBehaviour behaviour)
        {
            WorkSpace.WorkspaceScrollParent.X = behaviour.Scroll.X;
        
            if (!behaviour.UserScrolling && behaviour.ScrollVelocity.Length() < 2)
            {
                WorkSpace.EnterStation((Station.StationType)(ScrollBehaviour.CurrentPage + 1), true);
            }
        }

        /// <summary>
        /// Exposes the X scroll as a settable property so AutoScrollToStart can tween it. The
        /// setter keeps the current Y scroll.
        /// </summary>
        public float ScrollX
        {
            get { return ScrollBehaviour.Scroll.X; }
            set { ScrollBehaviour.Scroll = new PointF(value, ScrollBehaviour.Scroll.Y); }
        }

        private void onScrollTouchMove(TouchArea touchArea)
        {
            // A horizontal drag of more than 50 leaves the active station. A null DragDistance
            // counts as zero and does nothing.
            if (Math.Abs(touchArea.DragDistance.GetValueOrDefault().X) > 50)
            {
                WorkSpace.ExitActiveStation();
            }
        }

        private void onScrollTouchUp(TouchArea touchArea)
        {
        }

        #endregion

        #region Home Button

        /// <summary>
        /// Waits 180 frames, which covers the intro scroll, then enters the Dry station with false
        /// as its second argument.
        /// </summary>
        private IEnumerator<IYield> delayEnteringFirstStation()
        {
            yield return Coroutine.YieldForFrames(180);
            WorkSpace.EnterStation(Station.StationType.Dry, false);
        }

        private void homeButtonAction()
        {
            // Replaces this scene with a new title scene.
            App.CurrentScene = new TitleScene();
        }

        private void removeHomeButtonTween()
        {
            if (homeButtonTween != null)
            {
                TweenManager.CancelTween(homeButtonTween);
                homeButtonTween = null;
            }
        }

        /// <summary>
        /// Without animation, visibility and input switch at once and any running slide is
        /// cancelled. With animation, any running slide is cancelled first, so a reverse call
        /// mid-slide takes over. Showing starts the button one width past the left edge, slides it
        /// to its stored X, and enables it only when the tween ends. Hiding slides it out the same
        /// way, then disables and hides it when the tween ends.
        /// </summary>
        public void ShowHomeButton(bool value, bool animate = true)
        {
            if (!animate)
            {
                homeButton.DisplayObject.Visible = value;
                homeButton.Enabled = value;
                removeHomeButtonTween();
            }
            else
            {
                removeHomeButtonTween();
                if (value)
                {
                    homeButton.DisplayObject.X = -homeButton.DisplayObject.GetBounds().Width;
                    homeButton.DisplayObject.Visible = true;
                    homeButtonTween =
                        Tween(
                            homeButton.DisplayObject,
                            new { X = homeButtonInitPos.X },
                            EasingFuncs.SinEaseOut(10),
                            RepeatMode.None, 0,
                            onComplete: delegate
                            {
                                homeButton.Enabled = true;
                                removeHomeButtonTween();
                            });
                }
                else
                {
                    homeButton.DisplayObject.X = homeButtonInitPos.X;
                    homeButtonTween =
                        Tween(
                            homeButton.DisplayObject,
                            new { X = -homeButton.DisplayObject.GetBounds().Width },
                            EasingFuncs.SinEaseIn(10),
                            RepeatMode.None, 0,
                            onComplete: delegate
                            {
                                homeButton.Enabled = false;
                                homeButton.DisplayObject.Visible = false;
                                removeHomeButtonTween();
                            });
                }
            }
        }

        #endregion

        #region Back Button

        private void removeBackButtonTween()
        {
            if (backButtonTween != null)
            {
                TweenManager.CancelTween(backButtonTween);
                backButtonTween = null;
            }
        }

        /// <summary>
        /// Needs an active station, whose tool mode it exits. The button is disabled at once, then
        /// slides up until it sits just above the screen top: Y = -(View.Y + height). For example,
        /// with View.Y = 0 and a height of 40, it ends at -40.
        /// </summary>
        public void BackButtonAction()
        {
            removeBackButtonTween();
            WorkSpace.ActiveStation.ExitToolMode();
            Boffo.ChangeState(Boffo.BoffoState.ZoomOutReaction);

            backButton.Enabled = false;
            backButtonTween =
              Tween(
                  backButton.DisplayObject,
                  new { Y = 0 - (View.Y + backButton.DisplayObject.GetBounds().Height) },
                  EasingFuncs.SinEaseOut(20),
                  RepeatMode.None, 0,
                  onComplete: delegate
                  {
                      removeBackButtonTween();
                  });
        }

        #endregion

        #region External

        /// <summary>
        /// Called with the station's new tool mode. Entering any tool mode hides the home button,
        /// places the back button just above the top edge, slides it down to its stored Y, and
        /// shows a gesture hint for every mode except Sauces and Shakers. Returning to None brings
        /// the home button back and, if a hint clip exists but has not started fading, flags it to
        /// fade early. Scroll enablement is refreshed in both cases.
        /// </summary>
        public void OnToolModeChanged(Station station, Station.ToolMode mode)
        {
            if (mode != Station.ToolMode.None)
            {
                ShowHomeButton(false, true);
                backButton.Enabled = true;
                removeBackButtonTween();
                backButton.DisplayObject.Position = new PointF(backButton.DisplayObject.X,
                    0 - (View.Y + backButton.DisplayObject.GetBounds().Height));
                backButton.DisplayObject.Visible = true;
                backButtonTween = Tween(backButton.DisplayObject, new { Y = backButtonInitPos.Y }, EasingFuncs.SinEaseOut(20),
                        RepeatMode.None, 0,
                        onComplete: delegate
                        {
                            removeBackButtonTween();
                        });

                if(mode != Station.ToolMode.Sauces && mode != Station.ToolMode.Shakers)
                     ShowGestureHint(mode, true);
            }
            else
            {
                ShowHomeButton(true, true);
                if (gestureClip != null && gestureTween == null)
                {
                    gestureSkipToFade = true;
                }
            }
            refreshScrollEnabled();
        }

        /// <summary>
        /// Builds a new hint when none exists or when replace is true, first tearing down any
        /// current one so only one hint exists at a time. The template name is "GestureHint" plus
        /// the mode name. The per-mode position is then shifted down by the active station's
        /// StationAdjustmentY. For example, Cutting at (237, 152) with an adjustment of 10 ends at
        /// (237, 162). The clip stays invisible until the sequence shows it.
        /// </summary>
        public void ShowGestureHint(Station.ToolMode mode, bool replace = true)
        {
            if (gestureClip == null || replace)
            {
                removeGestureSequence();
                gestureClip =
            graphicsEngine.LibraryManager.LoadFromTemplate("GestureHint" + mode.ToString()) as AnimatedDisplayObject;
                gestureClip.Visible = false;
                LayerTop.AddChild(gestureClip);
                switch (mode)
                {
                    case Station.ToolMode.Cutting:
                        {
                            gestureClip.Position = new PointF(237, 152);
                        }
                        break;
                    case Station.ToolMode.Grating:
                        {
                            gestureClip.Position = new PointF(258, 172);
                            gestureClip.Rotation = 1.2f;
                        }
                        break;
                    case Station.ToolMode.Mixing:
                        {
                            gestureClip.Position = new PointF(240, 170);
                        }
                        break;
                    case Station.ToolMode.Sauces:
                        {
                            gestureClip.Position = new PointF(200, 148);
                        }
                        break;
                    case Station.ToolMode.Shakers:
                        {
                            gestureClip.Rotation = -1.3f;
                            gestureClip.Position = new PointF(204, 240);
                        }
                        break;
                }
                PointF closePos = new PointF(0,
                    WorkSpace.ActiveStation != null ? WorkSpace.ActiveStation.StationAdjustmentY : 0);
                gestureClip.Position = gestureClip.Position.Add(closePos);
                gestureRoutine = AddCoroutine(gestureSequence(gestureClip));
            }
        }

        #endregion

        #region Gesture Hint Sequence

        /// <summary>
        /// Waits until the active station is actually in a tool mode, then shows the clip and plays
        /// its "hint" label. It then waits for the clip to end or for the skip flag, fades the
        /// alpha to 0, and finally removes the clip and clears all hint state, including this
        /// coroutine.
        /// </summary>
        private IEnumerator<IYield> gestureSequence(AnimatedDisplayObject gestureClip)
        {
            yield return
                Coroutine.YieldCondition(() => WorkSpace.ActiveStation != null && WorkSpace.ActiveStation.ToolModeActive);
            gestureClip.Visible = true;
            var complete = false;
            gestureClip.GotoAndPlay("hint", 0,
                delegate
                {
                    complete = true;
                });
            yield return Coroutine.YieldCondition(() => complete || gestureSkipToFade);
            gestureTween = Tween(gestureClip, new { Alpha = 0f }, EasingFuncs.SinEaseIn(20));
            yield return Coroutine.YieldTween(gestureTween);
            removeGestureSequence();
        }

        /// <summary>
        /// Clears the skip flag, stops the sequence coroutine, cancels the fade and detaches the
        /// clip. Each step is skipped when its field is already null, so repeated calls are
        /// harmless.
        /// </summary>
        private void removeGestureSequence()
        {
            gestureSkipToFade = false;
            if (gestureRoutine != null)
            {
                RemoveCoroutine(gestureRoutine);
                gestureRoutine = null;
            }

            if (gestureTween != null)
            {
                TweenManager.CancelTween(gestureTween);
                gestureTween = null;
            }

            if (gestureClip != null)
            {
                gestureClip.RemoveFromParent();
                gestureClip = null;
            }
        }

        #endregion

        #region Food trays

        /// <summary>
        /// Maps to the four trays through getTray. None maps to no tray.
        /// </summary>
        public enum TrayType
        {
            None,
            Dry,
            Wet,
            Sauces,
            Shakers
        }

        /// <summary>
        /// Acts only on a tray that is hidden or hiding. The first showing of each type plays the
        /// full reveal, and later showings move straight to the chosen item, as tracked in
        /// shownTrayReveal. The tray's own scroll area then takes precedence over the page scroll
        /// and both edge zones, so swipes on the tray don't page the workspace. TrayType.None
        /// returns without doing anything.
        /// </summary>
        public void ShowTray(TrayType trayType)
        {
            var tray = getTray(trayType);
            if (tray == null) return;
            if (tray.State == Tray.TrayState.Hidden || tray.State == Tray.TrayState.Hiding)
            {
                if (tray != null)
                {
                    if (!shownTrayReveal.Contains(trayType))
                    {
                        shownTrayReveal.Add(trayType);
                        tray.ChangeState(Tray.TrayState.Revealing);
                    }
                    else
                    {
                        tray.ChangeState(Tray.TrayState.MoveToChosen);
                    }
                }
                ScrollBehaviour.TouchArea.GivePrecedenceToTouchArea(tray.ScrollBehaviour.TouchArea);
                pageLeftTouchArea.GivePrecedenceToTouchArea(tray.ScrollBehaviour.TouchArea);
                pageRightTouchArea.GivePrecedenceToTouchArea(tray.ScrollBehaviour.TouchArea);
            }
        }

        /// <summary>
        /// Needs a type other than None, because the tray is used without a null check. Only
        /// opened, moving or revealing trays start hiding. Precedence is removed from the page
        /// scroll only.
        /// </summary>
        public void HideTray(TrayType trayType)
        {
            var tray = getTray(trayType);
            if (tray.State == Tray.TrayState.Opened || tray.State == Tray.TrayState.MoveToChosen || tray.State == Tray.TrayState.Revealing)
            {
                tray.ChangeState(Tray.TrayState.Hiding);
                ScrollBehaviour.TouchArea.RemovePrecedence(tray.ScrollBehaviour.TouchArea);
            }
        }

        private Tray getTray(TrayType type)
        {
            switch (type)
            {
                case TrayType.Dry:
                    return dryTray;
                case TrayType.Wet:
                    return wetTray;
                case TrayType.Sauces:
                    return saucesTray;
                case TrayType.Shakers:
                    return shakersTray;
            }
            return null;
        }

        #endregion

        #region Menu

        /// <summary>
        /// Back navigation is allowed in any state other than None.
        /// </summary>
        public override bool CanGoBack()
        {
            return State != CookingAppState.None;
        }

        public delegate void UpdateState();

        #endregion
    }
}
