/*
 * Base for every kitchen station: it wraps a clip in three layers, tracks whether the station is
 * activated and which tool mode is active, and counts update frames for each. Entering or leaving
 * a tool mode tweens the Zoom property between 0 and 1, and setZoom uses that value to move and
 * scale the view and slide the bench. ToolModeActive becomes true only after the zoom-in tween
 * ends, while exiting clears it at once. Subclasses override the activation hooks and setZoom and
 * call these base versions first.
 */
using Millipede.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using TK421;

namespace App1.Core
{
    public abstract class Station : AppNode
    {
        public enum StationType
        {
            None,
            Dry,
            Wet,
            Cooking,
            Decorating,
            Eating
        }

        public enum ToolMode
        {
            None,
            Cutting,
            Grating,
            Mixing,
            Sauces,
            Shakers
        }

        /// <summary>
        /// Raised by the Mode setter with the new mode after it is stored.
        /// </summary>
        public delegate void ToolModeEvent(Station station, ToolMode mode);
        public ToolModeEvent OnToolModeChanged;

        public float BenchOffsetY = 146;

        public StationType Type { get; private set; }
        public DisplayObject Clip { get; private set; }
        public bool Activated { get; private set; }
        public int ActivatedCount { get; private set; }
        public PointF StationInitPos { get; private set; }
        public bool ToolModeActive { get; private set; }
        public int ToolModeActiveCount { get; private set; }

        ToolMode mode;
        public ToolMode Mode
        {
            get { return mode; }
            private set 
            {
                mode = value;
                if (OnToolModeChanged != null)
                    OnToolModeChanged(this, mode);
            }
        }

        public float StationAdjustmentY;

        public virtual bool DidSomethingInteresting() { return false; }

        protected GameScene gameScene;
        Tween zoomTween;
        ImageDisplayObject bench;
        PointF benchInitPos;
        const float StationScaleNormal = 1;
        const float StationScaleZoomed = 2f;

        public DisplayObject LayerLower { get; private set; }
        public DisplayObject LayerMiddle { get; private set; }
        public DisplayObject LayerUpper { get; private set; }

        public Station(StationType Type, DisplayObject clip, GameScene gameScene)
        {
            this.Type = Type;
            this.Clip = clip;
            this.gameScene = gameScene;

            LayerLower = new DisplayObject();
            LayerMiddle = new DisplayObject();
            LayerUpper = new DisplayObject();

            // Child order sets drawing order: lower, then middle, then upper on top.
            View.AddChild(LayerLower);
            View.AddChild(LayerMiddle);
            View.AddChild(LayerUpper);

            LayerLower.AddChild(clip);

            // The view takes over the clip's position and the clip moves to the origin, so all
            // three layers share the clip's coordinate space and StationInitPos records the
            // unzoomed spot.
            var p = clip.Position;
            View.Position = p;
            StationInitPos = p;
            clip.Position = PointF.Empty;

            bench = clip.FindByInstanceName("bench") as ImageDisplayObject;
            bench.ShrinkUVs(4);
            benchInitPos = bench.Position;
        }

        public virtual void ActivateStation()
        {
            Activated = true;
            // Counts from zero again on each activation; Update adds one per frame while
            // activated.
            ActivatedCount = 0;
        }
        public virtual void DeactivateStation()
        {
            Activated = false;
            gameScene.WorkSpace.Food.CheckIfItemsStuck();
        }
        public virtual void FoodLanded()
        {

        }
        public virtual void ActivateToolMode(ToolMode mode)
        {
            // The quiet music loop starts only when entering a tool mode from no mode.
            if (Mode == ToolMode.None && mode != Mode)
                audioEngine.Play("music_loop_quiet", 0.25f, 0, false);

            if (Mode != mode)
            {
                Mode = mode;

                gameScene.Boffo.ChangeState(Boffo.BoffoState.None);
                ToolModeActiveCount = 0;

                if (zoomTween != null)
                {
                    TweenManager.CancelTween(zoomTween);
                    zoomTween = null;
                }
                // ToolModeActive is set, and ToolModeActiveCount starts counting, only once the
                // 20-step zoom-in has finished.
                zoomTween = this.Tween(this, new{Zoom = 1}, 20, _onComplete: () =>
                    {
                        ToolModeActive = true;
                        zoomTween = null;
                    });

            }

            // Scroll permission is rechecked even when the mode did not change.
            gameScene.refreshScrollEnabled();
        }

        public virtual void ExitToolMode()
        {
            if (Mode != ToolMode.None)
            {
                audioEngine.Play("music_loop_excited", 0.25f, 0, false);

                // Cleared before the zoom-out starts, so tool input stops at once.
                ToolModeActive = false;

                if (zoomTween != null)
                {
                    TweenManager.CancelTween(zoomTween);
                    zoomTween = null;
                }
                Mode = ToolMode.None;
                zoomTween = this.Tween(this, new { Zoom = 0 }, 20, _onComplete: () =>
                {
                    zoomTween = null;
                });
            }
        }

        public float Zoom
        {
            get { return zoom; }
            set
            {
                zoom = value;
                setZoom(value);
            }
        }
        float zoom;
        /// <summary>
        /// At 0 the view sits at StationInitPos with scale 1; at 1 it is moved down by
        /// StationAdjustmentY and scaled by 2. Example: at 0.5 with an adjustment of 20, the view
        /// is 10 lower and scaled 1.5, and the bench moves up by (146 + 20) × 0.5 = 83.
        /// </summary>
        protected virtual void setZoom(float percent)
        {
            var desiredPosition = StationInitPos.Add(new PointF(0, StationAdjustmentY));
            View.Position = StationInitPos.Add(desiredPosition.Subtract(StationInitPos).Multiply(percent));
            View.Scale = StationScaleNormal + (StationScaleZoomed - StationScaleNormal) * percent;

            var modifiedBenchInitPos = benchInitPos.Subtract(new PointF(0, BenchOffsetY + StationAdjustmentY));
            bench.Position = benchInitPos.Add(modifiedBenchInitPos.Subtract(benchInitPos).Multiply(percent));
        }

        public override void Update()
        {
            base.Update();
            if (Activated)
                ActivatedCount++;
            if (ToolModeActive)
                ToolModeActiveCount++;
        }

        protected int maximumLooseItems = 256;
        protected virtual void LimitNumberOfLooseItems()
        {
            // Example: with 260 loose items and a limit of 256, the four smallest pieces by
            // polygon area are removed.
            var numToRemove = gameScene.WorkSpace.Food.LooseItems.Count - maximumLooseItems;
            if (numToRemove > 0)
            {
                // Sorting a copy, smallest area first, lets items be removed from the food's own
                // collection while iterating.
                var sorted = new List<LooseItem>(gameScene.WorkSpace.Food.LooseItems);
                sorted.Sort((a, b) => Core.LooseItem.PolygonArea(a.Sliceable.Vertices).CompareTo(
                    Core.LooseItem.PolygonArea(b.Sliceable.Vertices)));

                foreach (var item in sorted.GetRange(0, numToRemove))
                    gameScene.WorkSpace.Food.RemoveLooseItem(item);
            }
        }
    }
}
