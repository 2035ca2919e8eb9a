/*
 * Represents one piece of food on the work surface. It wraps a SliceableMulti and an optional
 * sibling that takes over when the piece is cut. State pairs a size (large, medium, small) with
 * cooked or uncooked. Each change is mirrored onto both sliceables as a UV set, a scale and a
 * cooked tint. SetCookedPercent drives the uncooked-to-cooked switch, and BreakDown steps the size
 * down. Update watches the food's heat setting and starts or stops a hopping loop, which moves the
 * piece through CookingMovement. Separate movement tweens handle bounces and moves, and a static
 * helper measures polygon area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TK421;
using System.Drawing;
using Millipede.Core;

namespace App1.Core
{ 
    public class LooseItem : AppNode
    {
        public enum FoodState
        {
            UncookedLarge,
            UncookedMedium,
            UncookedSmall,

            CookedLarge,
            CookedMedium,
            CookedSmall,
        }

        /// <summary>
        /// Cooked needs strictly more than this fraction; the tint ramps from here up to 1.0.
        /// </summary>
        public const float MIN_COOKED_PERCENT = 0.25f;

        /// <summary>
        /// When false, state changes leave both sliceables at their current scale.
        /// </summary>
        public bool SupportsScaling = true;

        /// <summary>
        /// The one bounce or move tween in flight; BounceLooseItem and MoveLooseItem replace it
        /// only when it is empty or they are told to override.
        /// </summary>
        public Tween movementTween;

        private GameScene gameScene;
        private float defaultScale;
        /// <summary>
        /// Rest position captured when heating starts; hop offsets are added to it, and it is
        /// restored when heat goes off.
        /// </summary>
        private PointF positionBeforeCooking;
        private CookingStation.HeatSetting currentHeatSetting;
        private Tween wiggleTween;
        /// <summary>
        /// Heat-derived factor: 1.0 is the slowest, 0.3 at Heat5. It shortens the hop timings and,
        /// through 1 - wiggleSpeedMod, sets the hop height.
        /// </summary>
        private float wiggleSpeedMod;
        /// <summary>
        /// Cached by SetSlicableBounds and PromoteSibling rather than measured on each query.
        /// </summary>
        private RectangleF sliceableLocalBounds;


        public LooseItem(GameScene gameScene, FoodState state, SliceableMulti sliceable, SliceableMulti sliceableSibling)
        {
            this.gameScene = gameScene;
            this.Sliceable = sliceable;
            this.SliceableSibling = sliceableSibling;

            // Divides out the starting size factor to recover the full-size scale. A Medium piece
            // at 0.5 gives 0.5 / 0.66 ≈ 0.758.
            this.defaultScale = sliceable.Scale / this.getScaleModForFoodState(state);

            this.refreshCookedState();
            // State starts as UncookedLarge, the enum default, so passing UncookedLarge makes
            // ChangeFoodState return early and leaves the sliceable's scale and UVs as they were.
            this.ChangeFoodState(state);

            SetSlicableBounds();
        }


        public FoodState State { get; private set; }

        /// <summary>
        /// LooseItem has one "internal" Sliceable. Once cut, this sliceable is removed and a sibling
        /// Sliceable is added to the LooseItem (for return transitions). This process is opaque to use-code.
        /// </summary>
        public SliceableMulti Sliceable { get; private set; }

        public SliceableMulti SliceableSibling { get; private set; }

        /// <summary>
        /// Setting the position moves the sibling too, so it is already in place if it is promoted.
        /// </summary>
        public PointF SliceablePosition
        {
            get { return this.Sliceable.Position; }
            set 
            { 
                this.Sliceable.Position = value;

                if (this.SliceableSibling != null)
                {
                    this.SliceableSibling.Position = value;
                }
            }
        }

        /// <summary>
        /// SliceableX and SliceableY let a tween drive one axis through SliceablePosition, as
        /// BounceLooseItem does with SliceableY.
        /// </summary>
        public float SliceableX
        {
            get { return this.SliceablePosition.X; }
            set { this.SliceablePosition = new PointF(value, this.SliceablePosition.Y); }
        }

        public float SliceableY
        {
            get { return this.SliceablePosition.Y; }
            set { this.SliceablePosition = new PointF(this.SliceablePosition.X, value); }
        }

        public bool HasBeenSliced { get; set; }

        public bool Sticky { get; set; }

        public LooseItem StuckTo { get; set; }

        /// <summary>
        /// Reset on each state change or promotion and incremented in Update; BreakDown uses it as
        /// a cooldown.
        /// </summary>
        public int FramesSinceLastStateChange { get; private set; }

        /// <summary>
        /// 0.0 to 1.0 cooked percent.
        /// </summary>
        public float CookedPercent { get; private set; }

        public bool Cooked
        {
            get { return this.CookedPercent > MIN_COOKED_PERCENT; }
        }


        public void SetSlicableBounds()
        {
            sliceableLocalBounds = this.Sliceable.GetBounds();
        }

        public RectangleF GetSlicableBounds()
        {
            return sliceableLocalBounds;
        }

        public RectangleF GetSlicableBounds(float xOffset, float yOffset)
        {
            // Shifts the cached bounds by the offsets without re-measuring.
            return new RectangleF(MilliMath.Add(sliceableLocalBounds.Location, xOffset, yOffset), sliceableLocalBounds.Size);
        }
        
        public RectangleF GetSlicableBoundsGlobal()
        {
            PointF localLocation = sliceableLocalBounds.Location;
            // Only the corner is converted to global space; the size stays in the sliceable's
            // local units.
            RectangleF globalBounds = new RectangleF(this.Sliceable.LocalToGlobal(localLocation), sliceableLocalBounds.Size);

            return globalBounds;
        }

        public RectangleF GetSlicableBoundsGlobal(float xOffset, float yOffset)
        {
            PointF localLocation = sliceableLocalBounds.Location;
            RectangleF globalBounds = new RectangleF(this.Sliceable.LocalToGlobal(localLocation), sliceableLocalBounds.Size);
            
            return new RectangleF(MilliMath.Add(globalBounds.Location, xOffset, yOffset), sliceableLocalBounds.Size);
        } 


        /// <summary>
        /// Waits three seconds, then swaps in the sibling.
        /// </summary>
        private IEnumerator<IYield> changeAfterDelay()
        {
            yield return Coroutine.YieldForSeconds(3);

            Console.WriteLine("*** changed");

            this.PromoteSibling();
        }

        /// <summary>
        /// Returns false and changes nothing when there is no sibling.
        /// </summary>
        public bool PromoteSibling()
        {
            bool didPromote = false;

            System.Diagnostics.Debug.Assert(this.Sliceable != null);

            if (this.SliceableSibling != null)
            {
                // The old sliceable is detached, and the sibling is shown, made current and
                // re-measured. The frame counter reset holds off BreakDown for another 60 updates.
                this.Sliceable.RemoveFromParent();
                
                this.SliceableSibling.Visible = true;
                this.Sliceable = this.SliceableSibling;
                this.SliceableSibling = null;

                this.sliceableLocalBounds = this.Sliceable.GetBounds();

                this.FramesSinceLastStateChange = 0;
                didPromote = true;
            }

            return didPromote;
        }

        public void ChangeFoodState(FoodState state)
        {
            // Passing the current state is a no-op, so the frame counter is not reset.
            if (this.State != state)
            {
                this.State = state;
                this.FramesSinceLastStateChange = 0;

                switch (state)
                {
                    case FoodState.UncookedLarge:
                    case FoodState.UncookedMedium:
                    case FoodState.UncookedSmall:
                        // Uncooked states show the first UV set and cooked states the second, on
                        // both sliceables.
                        this.Sliceable.ShowUVs1();
                        if(this.SliceableSibling != null)
                            this.SliceableSibling.ShowUVs1();
                        break;
                    case FoodState.CookedLarge:
                    case FoodState.CookedMedium:
                    case FoodState.CookedSmall:
                        this.Sliceable.ShowUVs2();
                        if (this.SliceableSibling != null)
                            this.SliceableSibling.ShowUVs2();
                        break;
                }
                if (this.SupportsScaling == true)
                {
                    // Size factor times defaultScale: with 0.758, Small gives 0.758 × 0.33 ≈ 0.25.
                    this.Sliceable.Scale = this.defaultScale * this.getScaleModForFoodState(state);
                    if (this.SliceableSibling != null)
                    {
                        this.SliceableSibling.Scale = this.Sliceable.Scale;
                    } 
                }
                // If the piece is already past MIN_COOKED_PERCENT, an uncooked state just set is
                // switched here to the cooked state of the same size. That inner call ends the
                // chain, because cooked states trigger no further change.
                this.refreshCookedState();
            }            
        }

        public void SetCookedPercent(float cookedPercent)
        {
            // Out-of-range input is clamped to 0..1 rather than rejected.
            this.CookedPercent = MilliMath.Clamp(cookedPercent, 0.0f, 1.0f);
            
            this.refreshCookedState();
        }

        private void refreshCookedState()
        {
            // Only uncooked states are promoted; nothing here turns a cooked piece back.
            if (this.Cooked)
            {
                if (this.State == FoodState.UncookedLarge)
                {
                    this.ChangeFoodState(FoodState.CookedLarge);
                }
                else if (this.State == FoodState.UncookedMedium)
                {
                    this.ChangeFoodState(FoodState.CookedMedium);
                }
                else if (this.State == FoodState.UncookedSmall)
                {
                    this.ChangeFoodState(FoodState.CookedSmall);
                }
            }

            // Maps 0.25–1.0 onto a 0–1 tint: 0.625 gives 0.5, and anything at or below 0.25 gives
            // 0.
            float mod = MilliMath.Clamp((this.CookedPercent - MIN_COOKED_PERCENT) / 0.75f, 0f, 1f);

            this.Sliceable.CookedPercent = mod;
            if (this.SliceableSibling != null)
            {
                this.SliceableSibling.CookedPercent = mod;
            }
        }

        /// <summary>
        /// Chooses by the member's name: Large 1.0, Medium 0.66, Small 0.33.
        /// </summary>
        private float getScaleModForFoodState(FoodState state)
        {
            if (state.ToString().Contains("Medium"))
            {
                return 0.66f;
            }
            if (state.ToString().Contains("Small"))
            {
                return 0.33f;
            }
            return 1.0f;
        }

        public bool BreakDown()
        {
            bool didBreak = false;

            // Needs more than 60 updates since the last state change, then steps one size down and
            // keeps the cooked flag. Small states and the cooldown both return false.
            if (this.FramesSinceLastStateChange > 60)
            {
                if (this.State == FoodState.UncookedLarge)
                {
                    this.ChangeFoodState(FoodState.UncookedMedium);
                    didBreak = true;
                }
                else if (this.State == FoodState.UncookedMedium)
                {
                    this.ChangeFoodState(FoodState.UncookedSmall);
                    didBreak = true;
                }
                else if (this.State == FoodState.CookedLarge)
                {
                    this.ChangeFoodState(FoodState.CookedMedium);
                    didBreak = true;
                }
                else if (this.State == FoodState.CookedMedium)
                {
                    this.ChangeFoodState(FoodState.CookedSmall);
                    didBreak = true;
                }
            }

            return didBreak;
        }

        public override void Update()
        {
            base.Update();

            this.FramesSinceLastStateChange++;

            // Reacts only when the heat setting changes, not on every frame.
            if (this.gameScene.WorkSpace.Food.CurrentHeatSetting != this.currentHeatSetting)
            {
                this.currentHeatSetting = this.gameScene.WorkSpace.Food.CurrentHeatSetting;

                if (this.currentHeatSetting == CookingStation.HeatSetting.Off)
                {
                    if (this.wiggleTween != null)
                    {                        
                        this.stopWiggleTween();
                        // Restores the rest position only when a wiggle was running, since
                        // positionBeforeCooking is captured only when one starts.
                        this.SliceablePosition = this.positionBeforeCooking;
                    }
                }
                else
                {
                    // A change between two non-off settings only updates the factor; the running
                    // loop uses it from its next cycle on.
                    this.wiggleSpeedMod = this.getCookingSpeedMod(currentHeatSetting);

                    if (this.wiggleTween == null)
                    {
                        this.positionBeforeCooking = this.SliceablePosition;
                        this.nextCookingTween();
                    }
                }
            }
        }

        private void stopWiggleTween()
        {
            if (this.wiggleTween != null)
            {
                this.TweenManager.CancelTween(this.wiggleTween);
                this.wiggleTween = null;
            }
        }

        private void nextCookingTween()
        {
            // Random value between 45 and 75 times the factor, passed as the tween's fifth
            // argument. Heat3 at 0.6 gives 27 to 45.
            int duration = MilliMath.RandomInt((int)(45.0f * this.wiggleSpeedMod), (int)(75.0f * this.wiggleSpeedMod));

            // One cycle raises cookingMovement to 1 with SinEaseOut, drops it to 0 with a bounce,
            // then calls itself. wiggleTween always holds the current half, so stopWiggleTween
            // cancels whichever is running.
            this.wiggleTween = this.Tween
            (
                this,
                new { cookingMovement = 1.0f },
                EasingFuncs.SinEaseOut((int)(18.0f * this.wiggleSpeedMod)),
                RepeatMode.NormalRepeatMode,
                duration,
                null, null,
                () =>
                {
                    this.wiggleTween = this.Tween
                        (
                            this,
                            new { cookingMovement = 0.0f },
                            EasingFuncs.BounceEaseOut((int)(12.0f * this.wiggleSpeedMod)),
                            RepeatMode.NormalRepeatMode,
                            0,
                            null, null,
                            () =>
                            {
                                this.nextCookingTween();
                            }
                        );
                }
            );
        }

        float cookingMovement;
        public float CookingMovement 
        {
            get { return this.cookingMovement; }
            set
            {
                cookingMovement = value;

                const float minJump = -2.0f;
                const float maxJump = -7.0f;
                // Full hop while CookedPercent is at most 0.65, fading linearly to none at 0.85;
                // at 0.75, mod is 0.5.
                float mod = 1-MilliMath.Clamp((CookedPercent - 0.65f)/0.2f, 0.0f, 1.0f);
                
                // The Y offset is -2 - 5 × value, scaled by (1 - wiggleSpeedMod) × mod. At Heat5
                // (0.3) with value 1 and mod 1, it is -7 × 0.7 = -4.9. At value 0 the piece still
                // sits 2 × that factor above the rest point, and a factor of 1.0 gives no hop at
                // all.
                this.SliceablePosition = MilliMath.Add(this.positionBeforeCooking, MilliMath.Multiply(new PointF(0.0f, minJump + ((maxJump - minJump) * value)), (1.0f - this.wiggleSpeedMod) * mod));
            } 
        }

        /// <summary>
        /// Any setting not listed, Off included, gets 1.0.
        /// </summary>
        private float getCookingSpeedMod(CookingStation.HeatSetting heatSetting)
        {
            switch (heatSetting)
            {
                case CookingStation.HeatSetting.Heat2:
                    return 0.85f;
                case CookingStation.HeatSetting.Heat3:
                    return 0.6f;
                case CookingStation.HeatSetting.Heat4:
                    return 0.45f;
                case CookingStation.HeatSetting.Heat5:
                    return 0.3f;
                default:
                    return 1.0f;
            }
        }



        public void BounceLooseItem(float height, int duration = 12, bool overrideTween = true)
        {
            // Runs when nothing is moving or when overrideTween is true; either way, any current
            // movement tween is cancelled first.
            if (this.movementTween == null || overrideTween == true)
            {
                this.RemoveMovementTween();

                // The base Y is captured before the rise, so the fall returns exactly here.
                float posY = this.SliceableY;

                this.movementTween = this.Tween(this, new { SliceableY = posY - height }, EasingFuncs.SinEaseOut(duration), RepeatMode.NormalRepeatMode, 0, null, null,
                () =>
                {
                    // The thud plays 60% of duration frames after the peak: 7 frames for the
                    // default 12.
                    this.Dispatch.InFrames((int)(duration * 0.6f), () =>
                    {
                        this.gameScene.PlaySFX("sfx.chopping.softthud");
                    });

                    this.movementTween = this.Tween(this, new { SliceableY = posY }, EasingFuncs.BounceEaseOut(duration), RepeatMode.NormalRepeatMode, 0, null, null, 
                    () =>
                    {
                        this.RemoveMovementTween();
                    });
                }, false);
            }
        }

        public void MoveLooseItem(PointF moveTo, int duration = 12, bool overrideTween = true)
        {
            if (this.movementTween == null || overrideTween == true)
            {
                this.RemoveMovementTween();
                
                // Tweens both axes together with SinEaseOut and clears movementTween on arrival.
                this.movementTween = this.Tween(this, new { SliceableX = moveTo.X, SliceableY = moveTo.Y }, EasingFuncs.SinEaseOut(duration), RepeatMode.NormalRepeatMode, 0, null, null,
                () =>
                {
                    this.RemoveMovementTween();
                });
            }            
        }

        public void RemoveMovementTween()
        {
            if (this.movementTween != null)
            {
                this.TweenManager.CancelTween(this.movementTween);
                this.movementTween = null;
            }
        }

        /// <summary>
        /// Trapezoid sum over the edges using only X and Y; the sign follows winding order. The
        /// unit square (0,0),(1,0),(1,1),(0,1) gives -1.
        /// </summary>
        static float SignedPolygonArea(OpenTK.Vector4[] Vertices)
        {
            // Add the first point to the end.
            int num_points = Vertices.Length;
            PointF[] pts = new PointF[num_points + 1];
            for (int i = 0; i <= num_points; ++i)
            {
                // The index wraps, so the extra last entry repeats the first vertex and closes the
                // polygon. An empty array makes the modulo divide by zero and throw.
                int index = (i >= Vertices.Length) ? i % Vertices.Length : i;
                pts[i] = new PointF(Vertices[index].X, Vertices[index].Y);
            }

            // Get the areas.
            float area = 0;
            for (int i = 0; i < num_points; i++)
            {
                area += (pts[i + 1].X - pts[i].X) * (pts[i + 1].Y + pts[i].Y) / 2;
            }

            // Return the result.
            return area;
        }

        public static float PolygonArea(OpenTK.Vector4[] Vertices)
        {
            // The absolute value removes the dependence on winding order: the square above gives
            // 1.
            return Math.Abs(SignedPolygonArea(Vertices));
        }


        public override void Dispose()
        {
            // Cancels the movement tween and detaches both display objects before base disposal.
            this.RemoveMovementTween();

            if (this.Sliceable != null)
            {
                this.Sliceable.RemoveFromParent();
                this.Sliceable = null;
            }

            if (this.SliceableSibling != null)
            {
                this.SliceableSibling.RemoveFromParent();
                this.SliceableSibling = null;
            }

            base.Dispose();
        }
    }
}
