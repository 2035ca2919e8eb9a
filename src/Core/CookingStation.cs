/*
 * Runs the cooking station: a heat slider that snaps to six positions (Off and Heat1–Heat5) drives
 * the stove, flame, ember, smoke and sizzle visuals and the heat applied to the current food.
 * Touch handlers move the slider through a small state machine: dragging, a snap tween to the
 * nearest notch on release, or a tween to a notch tapped on the bar. The heat setting is
 * recomputed from the slider's X only when a tween finishes, so values met during a drag never
 * reach the food. Update turns the touch handlers on or off whenever the station becomes or stops
 * being active without a tool mode.
 */
using System;
using System.Drawing;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Millipede.Core;
using TK421;

namespace App1.Core
{
    public class CookingStation : Station
    {
        /// <summary>
        /// Stationary and Dragging need no setup; DragTransition and TransitionToSetting each start
        /// a tween that returns the state to Stationary when it ends.
        /// </summary>
        public enum SliderState
        {
            None,
            Stationary,
            Dragging,
            DragTransition,
            TransitionToSetting,
        }

        /// <summary>
        /// Numeric values matter: a slider notch index i maps to (HeatSetting)(i + 1), so notch 0
        /// is Off and notch 5 is Heat5, and None is never produced from a position.
        /// </summary>
        public enum HeatSetting
        {
            None,
            Off,
            Heat1,
            Heat2,
            Heat3,
            Heat4,
            Heat5
        }

        /// <summary>
        /// Extra margin, in pixels, around the slider and bar touch areas and the drag-start hit
        /// test.
        /// </summary>
        const float SliderBuffer = 10;

        AnimatedDisplayObject stove;
        AnimatedDisplayObject flamesBG, flamesFG;
        AnimatedDisplayObject embers;
        DisplayObject slider, sliderBar;
        TouchArea sliderTouchArea, barTouchArea;
        TouchArea stationTouchArea;
        PointF dragStartSlider, dragStartTouch;
        float dragMinX, dragMaxX;
        Tween sliderTween, sliderPromptTween;
        HeatSetting transitionSetting;

        ImageDisplayObject panMask;

        bool hasSeenSliderPromptAnimation;
        public SliderState State { get; private set; }
        /// <summary>
        /// Counts every enum value except None, giving 6 notches and 5 gaps between them.
        /// </summary>
        int TotalHeatSettings { get { return Enum.GetValues(typeof(HeatSetting)).Length - 1; } }
        public HeatSetting CurrentHeatSetting { get; private set; }

        public CookingStation(DisplayObject clip, GameScene gameScene)
            : base(StationType.Cooking, clip, gameScene)
        {
            // The mask is hidden and drawn with the discard shader; FoodLanded later attaches it
            // as the food's mask.
            panMask = clip["panMask"] as ImageDisplayObject;
            panMask.Visible = false;
            var panMaskShader = graphicsEngine.EffectManager.LoadEffect("Shader.vsh", "DiscardShader.fsh", true);
            panMask.Shader = panMaskShader;

            stove = clip["stove"] as AnimatedDisplayObject;
            flamesBG = clip["flamesBG"] as AnimatedDisplayObject;
            flamesFG = clip["flamesFG"] as AnimatedDisplayObject;
            embers = clip["embers"] as AnimatedDisplayObject;
            slider = clip["heatSlider"];
            sliderBar = clip["heatSliderBar"];

            // The slider's starting X is the Off notch, and the Heat5 end is the same distance
            // past the bar's X, so the bar sits centred on the track: slider at 10 and bar at 60
            // gives a track from 10 to 110.
            dragMinX = slider.X;
            dragMaxX = sliderBar.X + (sliderBar.X - dragMinX);

            sliderTouchArea = AddTouchArea(slider, SliderBuffer);
            barTouchArea = AddTouchArea(sliderBar, SliderBuffer);
            // The whole station view receives slider move/up/cancel events, so a drag continues
            // even when the finger leaves the slider itself.
            stationTouchArea = AddTouchArea(View);

            // Global positions are captured before re-parenting into LayerUpper and converted back
            // afterwards, so the foreground flames and embers stay on screen where they were.
            var flamesFGOld = flamesFG.LocalToGlobal(0, 0);
            var embersOld = embers.LocalToGlobal(0, 0);
            LayerUpper.AddChild(flamesFG);
            LayerUpper.AddChild(embers);
            // After leaving the clip these objects no longer inherit its scale, so it is
            // multiplied in by hand.
            flamesFG.Scale = flamesFG.Scale * clip.Scale;
            embers.Scale = embers.Scale * clip.Scale;
            flamesFG.Position = LayerUpper.GlobalToLocal(flamesFGOld);
            embers.Position = LayerUpper.GlobalToLocal(embersOld);

            var smokeTexture = graphicsEngine.LibraryManager.TextureImage("ParticleBlackSmoke");
            var smokeConfig = new ParticleEmitterConfig
            {
                Lifespan = 2f,
                LifespanVariance = 0.4f,
                EmitterXVariance = 60,
                EmitterY = -30,
                EmitterYVariance = 10,
                Speed = 6,
                SpeedVariance = 2,
                StartScale = 4.5f,
                StartScaleVariance = 0.5f,
                EndScale = 0.6f,
                EndScaleVariance = 0.4f,
                EmitAngle = 270,
                EmitAngleVariance = 30,
                StartAlpha = 0.3f,
                StartAlphaVariance = 0.1f,
                EndAlpha = 0
            };
            // The emitter must exist before refreshStoveHeat runs below, because the Off branch
            // there stops it.
            smokeEmitter = new ParticleEmitter(new TextureImage[] { smokeTexture }, smokeConfig, 1f, 16);
            clip.AddChild(smokeEmitter.View);
            Add(smokeEmitter);
            smokeEmitter.Start(-1);

            // Sets the station to its unzoomed position, scale and bench placement through the
            // base setZoom.
            Zoom = 0;
            // CurrentHeatSetting starts as None, so this first call always sees a change and sets
            // up stove, flames and embers for the slider's starting position.
            refreshStoveHeat();
            ChangeSliderState(SliderState.Stationary);
            // mainViewEnabled is still false here, so this runs the unsubscribe branch, which is
            // harmless when no handlers are attached yet.
            refreshButtons();
        }
        public override void ActivateStation()
        {
            base.ActivateStation();
        }
        public override void DeactivateStation()
        {
            base.DeactivateStation();

            if (gameScene.WorkSpace != null && gameScene.WorkSpace.Food != null)
            {
                gameScene.WorkSpace.Food.LayerMain.MaskObject = null;
                gameScene.WorkSpace.Food.setHeatBeingApplied(HeatSetting.Off);
                if (gameScene.WorkSpace.Food.CurrentHeatedState == Food.HeatedState.Burnt)
                    gameScene.Boffo.ForceBurntFoodRecovery();
            }
        }
        public override void FoodLanded()
        {
            base.FoodLanded();
            if (gameScene.WorkSpace != null && gameScene.WorkSpace.Food != null)
                gameScene.WorkSpace.Food.setHeatBeingApplied(CurrentHeatSetting);

            gameScene.WorkSpace.Food.LayerMain.MaskObject = panMask;
        }

        private void refreshButtons()
        {
            if (mainViewEnabled)
            {
                stationTouchArea.OnTouchDown += onSliderTouchDown;
                stationTouchArea.OnTouchMove += onSliderTouchMove;
                stationTouchArea.OnTouchUp += onSliderTouchUp;
                stationTouchArea.OnTouchCancel += onSliderTouchCancel;
                barTouchArea.OnTouchDown += onBarTouchDown;

                // Gives the slider and bar touches priority over the scene's scrolling, so
                // dragging the slider does not scroll the scene.
                if (gameScene.ScrollBehaviour != null)
                {
                    gameScene.ScrollBehaviour.TouchArea.GivePrecedenceToTouchArea(sliderTouchArea);
                    gameScene.ScrollBehaviour.TouchArea.GivePrecedenceToTouchArea(barTouchArea);
                }
            }
            else
            {
                // If input is turned off mid-drag, the slider snaps to the nearest notch instead
                // of staying between notches.
                if (State == SliderState.Dragging)
                    ChangeSliderState(SliderState.DragTransition);

                stationTouchArea.OnTouchDown -= onSliderTouchDown;
                stationTouchArea.OnTouchMove -= onSliderTouchMove;
                stationTouchArea.OnTouchUp -= onSliderTouchUp;
                stationTouchArea.OnTouchCancel -= onSliderTouchCancel;
                barTouchArea.OnTouchDown -= onBarTouchDown;

                if (gameScene.ScrollBehaviour != null)
                {
                    gameScene.ScrollBehaviour.TouchArea.RemovePrecedence(sliderTouchArea);
                    gameScene.ScrollBehaviour.TouchArea.RemovePrecedence(barTouchArea);
                }
            }
        }

        public void TransitionToHeatSetting(HeatSetting heatSetting)
        {
            transitionSetting = heatSetting;
            ChangeSliderState(SliderState.TransitionToSetting);
        }
        public void ChangeSliderState(SliderState sliderState)
        {
            // A repeated request for the current state does nothing, which is why onBarTouchDown
            // first switches to None before restarting TransitionToSetting.
            if (State != sliderState)
            {
                // Only one slider tween runs at a time; the old one is cancelled so its completion
                // callback cannot fire after the state changes.
                if (sliderTween != null)
                {
                    TweenManager.CancelTween(sliderTween);
                    sliderTween = null;
                }

                State = sliderState;
                switch (sliderState)
                {
                    case SliderState.Stationary:
                        break;
                    case SliderState.Dragging:
                        break;
                    case SliderState.DragTransition:
                        // Example: track 10–110 and slider released at 47: the fraction 0.37 times
                        // 5 gaps is 1.85, rounded to notch 2 (Heat2), so the target X is 10 + 100
                        // × 0.4 = 50.
                        var closestX = getClosestHeatSettingX(slider.Position.X);
                        sliderTween = Tween(slider, new { X = closestX }, 15,
                            _onComplete: () =>
                                {
                                    // The state goes back to Stationary before the heat is
                                    // refreshed, so the refresh reads the slider's final snapped
                                    // X.
                                    ChangeSliderState(SliderState.Stationary);
                                    refreshStoveHeat();
                                });
                        break;
                    case SliderState.TransitionToSetting:
                        var notchX = getNotchX(transitionSetting);
                        sliderTween = Tween(slider, new { X = notchX }, 15,
                            _onComplete: () =>
                            {
                                ChangeSliderState(SliderState.Stationary);
                                refreshStoveHeat();
                            });
                        break;
                }
            }
        }

        void refreshStoveHeat()
        {
            var closestIndex = getClosestHeatSettingIndex(slider.X);
            // Uses the same index-to-setting mapping as onBarTouchDown and StartSmoke.
            var closestHeatSetting = (HeatSetting)(closestIndex + 1);
            if (CurrentHeatSetting != closestHeatSetting)
            {
                CurrentHeatSetting = closestHeatSetting;
                // Stove frame labels are the lower-cased setting names, such as "off" or "heat3";
                // flame labels add "Start" or "Loop" to the same names.
                stove.GotoAndStop(closestHeatSetting.ToString().ToLower());

                // All sizzle loops are cleared first so that at most one sizzle for the new level
                // is left playing.
                audioEngine.ClearSound("sfx.cooking.sizzle1");
                audioEngine.ClearSound("sfx.cooking.sizzle2");
                audioEngine.ClearSound("sfx.cooking.sizzle3");
                audioEngine.ClearSound("sfx.cooking.sizzle4");
                audioEngine.ClearSound("sfx.cooking.sizzle5");

                if (closestHeatSetting == HeatSetting.Off)
                {
                    flamesBG.GotoAndStop("off");
                    flamesFG.GotoAndStop("off");
                    smokeEmitter.Stop(false);
                }
                else
                {
                    // Sizzle plays only when edible food is present and this is the workspace's
                    // active station.
                    if (gameScene.WorkSpace.Food != null && gameScene.WorkSpace.Food.IsEdible && gameScene.WorkSpace.ActiveStation == this)
                    {
                        if (closestHeatSetting == HeatSetting.Heat1)
                            gameScene.PlaySFX("sfx.cooking.sizzle1", 0.3f);
                        else if (closestHeatSetting == HeatSetting.Heat2)
                            gameScene.PlaySFX("sfx.cooking.sizzle2", 0.3f);
                        else if (closestHeatSetting == HeatSetting.Heat3)
                            gameScene.PlaySFX("sfx.cooking.sizzle3", 0.3f);
                        else if (closestHeatSetting == HeatSetting.Heat4)
                            gameScene.PlaySFX("sfx.cooking.sizzle4", 0.3f);
                        else if (closestHeatSetting == HeatSetting.Heat5)
                            gameScene.PlaySFX("sfx.cooking.sizzle5", 0.3f);
                    }

                    // Each flame layer plays its start clip once, then switches to the matching
                    // loop clip with -1.
                    flamesBG.GotoAndPlay(closestHeatSetting.ToString().ToLower() + "Start", onEnd: c => 
                        { 
                            flamesBG.GotoAndPlay(closestHeatSetting.ToString().ToLower() + "Loop", -1); 
                        });
                    flamesFG.GotoAndPlay(closestHeatSetting.ToString().ToLower() + "Start", onEnd: c => 
                        { 
                            flamesFG.GotoAndPlay(closestHeatSetting.ToString().ToLower() + "Loop", -1); 
                        });
                    if (gameScene.WorkSpace.Food != null && gameScene.WorkSpace.Food.CurrentHeatedState == Food.HeatedState.Burnt)
                        StartSmoke();
                }
                // Embers appear only from Heat3 upward.
                if (CurrentHeatSetting >= HeatSetting.Heat3)
                {
                    embers.Visible = true;
                    embers.GotoAndPlay("embersLoop", -1);
                }
                else
                {
                    embers.Visible = false;
                }

                // The food gets the new heat on every change, including Off.
                if (gameScene.WorkSpace != null && gameScene.WorkSpace.Food != null)
                    gameScene.WorkSpace.Food.setHeatBeingApplied(closestHeatSetting);
            }
        }

        public void AnimateSliderPrompt()
        {
            // The prompt nudge plays at most once for each station instance.
            if (hasSeenSliderPromptAnimation)
                return;
            hasSeenSliderPromptAnimation = true;
            var tipDistance = 55;
            var targetPosition = slider.Position.X + tipDistance;
            var returnPosition = slider.Position.X;
            // Slides the slider 55 units toward higher heat and bounces it back; the heat setting
            // is not refreshed because no slider-state tween completes.
            sliderPromptTween = Tween(slider, new { X = targetPosition }, 30, _ease: EasingFuncs.SinEaseInOut,
                _onComplete: () =>
                    {
                        sliderPromptTween = Tween(slider, new { X = returnPosition }, 30, _ease: EasingFuncs.BouncePastEaseOut,
                            _onComplete: () =>
                            {
                                sliderPromptTween = null;
                            });
                    });
        }
        
        /// <summary>
        /// Slider input is live only while the station is activated and no tool mode is in use.
        /// </summary>
        bool isMainViewEnabled()
        {
            return Activated && Mode == ToolMode.None;
        }
        bool mainViewEnabled;
        public override void Update()
        {
            base.Update();

            var mainViewCheck = isMainViewEnabled();
            // refreshButtons runs only when this flag changes, so handlers are attached once and
            // detached once rather than added again every frame.
            if (mainViewEnabled != mainViewCheck)
            {
                mainViewEnabled = mainViewCheck;
                refreshButtons();
            }
        }
        private void onSliderTouchDown(TouchArea touchArea)
        {
            // Stops the prompt animation as soon as the player touches, so it does not fight a
            // drag; ChangeSliderState does not cancel this tween.
            if (sliderPromptTween != null)
            {
                TweenManager.CancelTween(sliderPromptTween);
                sliderPromptTween = null;
            }
        }
        private void onSliderTouchMove(TouchArea touchArea)
        {
            if (!touchArea.TouchPosition.HasValue)
                return;
            var touchPos = touchArea.TouchPosition.Value;

            // Until a drag starts, the touch start point is reset on every move, so the drag
            // offset is measured from the first move that lands on the slider; a move there also
            // takes over a running snap tween.
            if (State == SliderState.Stationary || State == SliderState.DragTransition || State == SliderState.TransitionToSetting)
            {
                dragStartTouch = touchPos;

                // The hit test uses the slider's bounds in the station view, grown by SliderBuffer
                // on each side.
                var exRect = slider.GetBounds(View).ExpandFromCenter(SliderBuffer);
                if (exRect.Contains(touchPos))
                {
                    dragStartSlider = slider.Position;
                    ChangeSliderState(SliderState.Dragging);
                }
            }

            if (State == SliderState.Dragging)
            {
                // The touch offset is divided by the clip scale to turn screen movement into
                // slider units; only X is used, and Y stays unchanged.
                var scaledDragDelta = touchPos.Subtract(dragStartTouch).Multiply(1 / Clip.Scale);
                var newPoint = new PointF(dragStartSlider.Add(scaledDragDelta).X, slider.Position.Y);
                // Clamped to the track, so a drag can never move past Off or Heat5.
                newPoint.X = MathExt.Clamp(newPoint.X, dragMinX, dragMaxX);
                slider.Position = newPoint;
            }
        }
        private void onSliderTouchUp(TouchArea touchArea)
        {
            if (State == SliderState.Dragging)
            {
                ChangeSliderState(SliderState.DragTransition);
            }
        }
        private void onSliderTouchCancel(TouchArea touchArea)
        {
            onSliderTouchUp(touchArea);
        }

        private void onBarTouchDown(TouchArea touchArea)
        {
            if (!touchArea.TouchPosition.HasValue)
                return;

            // Taps on the bar are ignored while a drag is in progress.
            if (State == SliderState.Stationary || State == SliderState.DragTransition || State == SliderState.TransitionToSetting)
            {
                var closestIndex = getClosestHeatSettingIndex(touchArea.TouchPosition.Value.X);
                var closestHeatSetting = (HeatSetting)(closestIndex + 1);

                // Resetting to None lets a second tap during a running move start a fresh tween
                // toward the newly tapped notch.
                if (State == SliderState.TransitionToSetting)
                    ChangeSliderState(SliderState.None);

                TransitionToHeatSetting(closestHeatSetting);
            }
        }
        int getClosestHeatSettingIndex(float x)
        {
            // Maps x linearly onto 0–5 and rounds; Math.Round rounds exact halves to even, so a
            // fraction landing on 2.5 gives notch 2.
            var maxWidthDiff = dragMaxX - dragMinX;
            var currentWidthDiff = (x - dragMinX) / maxWidthDiff;
            return (int)Math.Round(currentWidthDiff * (TotalHeatSettings - 1));
        }
        float getClosestHeatSettingX(float x)
        {
            var maxWidthDiff = dragMaxX - dragMinX;
            // Turns the nearest notch index back into an X on the track.
            var fraction = (float)getClosestHeatSettingIndex(x) / (TotalHeatSettings - 1);
            return dragMinX + maxWidthDiff * fraction;
        }
        float getNotchX(HeatSetting heatSetting)
        {
            var maxWidthDiff = dragMaxX - dragMinX;
            // Example: Heat4 has value 5, so the fraction is (5 − 1) / 5 = 0.8, giving 10 + 100 ×
            // 0.8 = 90 on a 10–110 track.
            var fraction = (float)((int)heatSetting - 1) / (TotalHeatSettings - 1);
            return dragMinX + maxWidthDiff * fraction;
        }
        public void StartSmoke()
        {
            // The level comes from the slider's current X rather than CurrentHeatSetting, so it
            // can differ while the slider sits between notches.
            var closestIndex = getClosestHeatSettingIndex(slider.X);
            var currentSetting = (HeatSetting)(closestIndex + 1);

            if (currentSetting == HeatSetting.Off)
            {
                smokeEmitter.Stop(false);
                return;
            }
            else if (currentSetting == HeatSetting.Heat1)
            {
                smokeEmitter.EmissionRate = 3;
                smokeEmitter.Config.StartScale = 2f;
            }
            else if (currentSetting == HeatSetting.Heat2)
            {
                smokeEmitter.EmissionRate = 3;
                smokeEmitter.Config.StartScale = 2.5f;
            }
            else if (currentSetting == HeatSetting.Heat3)
            {
                smokeEmitter.EmissionRate = 4;
                smokeEmitter.Config.StartScale = 3f;
            }
            else if (currentSetting == HeatSetting.Heat4)
            {
                smokeEmitter.EmissionRate = 5;
                smokeEmitter.Config.StartScale = 4f;
            }
            else if (currentSetting == HeatSetting.Heat5)
            {
                smokeEmitter.EmissionRate = 8;
                smokeEmitter.Config.StartScale = 4.5f;
            }

            // Emission rate and particle start size grow with heat, from 3 at scale 2 for Heat1 up
            // to 8 at scale 4.5 for Heat5.
            smokeEmitter.Start(-1);
        }

        ParticleEmitter smokeEmitter;
    }
}
