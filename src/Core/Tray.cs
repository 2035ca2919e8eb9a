/*
 * Lays a row of items out along a scrollable strip and slides the strip between an off-stage
 * position and its resting position. The constructor puts an empty content child under View and a
 * ScrollBehaviour over a viewSize rectangle, starting off stage. AddItem places each new item
 * right of the previous one inside that content child and widens the scroll extent, and onScroll
 * shifts the content child by the scroll X. ChangeState cancels any running slide and starts a
 * tween whose completion chains Revealing or MoveToChosen into Opened and Hiding into Hidden. The
 * items' drag events hold the scroll still while an item is dragged out.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Millipede.Core;
using TK421;

namespace App1.Core
{
    /// <summary>
    /// A strip of items along the bottom of the screen that slides up when shown and scrolls sideways.
    /// </summary>
    public class Tray : AppNode
    {
        /// <summary>
        /// Only Uniform changes the layout in AddItem; ItemWidth and Body both give each item a
        /// slot as wide as its own bounds.
        /// </summary>
        public enum ItemSpacingMethod
        {
            Uniform,
            ItemWidth,
            Body
        }

        /// <summary>
        /// The default value, and so the state before any ChangeState call, is Hidden, which
        /// matches the off-stage start set in the constructor.
        /// </summary>
        public enum TrayState
        {
            Hidden,
            Hiding,
            Revealing,
            MoveToChosen,
            Opened
        }

        private const int SlideFrames = 20;

        /// <summary>
        /// Resting position of View that the Revealing and MoveToChosen slides end at.
        /// </summary>
        private PointF defaultPosition;
        private PointF offStagePosition;
        private SizeF viewSize;
        private float itemSidePadding;
        private float itemSpacing;
        private float itemY;
        private ItemSpacingMethod spacingMethod;
        private Tween slideTween;
        /// <summary>
        /// Left edge of the next item's slot in content coordinates, plus one itemSpacing past the
        /// last slot.
        /// </summary>
        private float nextItemLeft;
        /// <summary>
        /// Used only by Uniform spacing; items already placed keep their slots when a wider item
        /// arrives later.
        /// </summary>
        private float widestItem;

        public Tray(PointF defaultPosition, PointF offStagePosition, SizeF viewSize, float itemSidePadding, float itemSpacing, float itemY, ItemSpacingMethod spacingMethod)
        {
            this.defaultPosition = defaultPosition;
            this.offStagePosition = offStagePosition;
            this.viewSize = viewSize;
            this.itemSidePadding = itemSidePadding;
            this.itemSpacing = itemSpacing;
            this.itemY = itemY;
            this.spacingMethod = spacingMethod;
            nextItemLeft = itemSidePadding;

            TrayItems = new List<TrayItem>();
            // Items go into this child rather than View itself, so scrolling moves only the items
            // while View keeps its position.
            ScrollContentParentMasked = new DisplayObject();
            View.AddChild(ScrollContentParentMasked);
            View.Position = offStagePosition;

            ScrollBehaviour = new ScrollBehaviour(View, new RectangleF(PointF.Empty, viewSize));
            ScrollBehaviour.OnScroll += onScroll;
            // The scroll value at each touch down is kept so that a drag starting from this touch
            // can put the scroll back.
            ScrollBehaviour.TouchArea.OnTouchDown += area => scrollAtTouchDown = ScrollBehaviour.Scroll;
            Add(ScrollBehaviour);
        }

        public TrayState State { get; private set; }

        public ScrollBehaviour ScrollBehaviour { get; private set; }

        public List<TrayItem> TrayItems { get; private set; }

        public DisplayObject ScrollContentParentMasked { get; private set; }

        /// <summary>
        /// Matches names by prefix ignoring case, skips unnamed children and orders the rest by X
        /// ascending.
        /// </summary>
        public static List<DisplayObject> FindAndXSortChildren(DisplayObject clip, string prefix)
        {
            return clip.Children.Where(child => child.Name != null && child.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).OrderBy(child => child.X).ToList();
        }

        public void AddItem(TrayItem item)
        {
            TrayItems.Add(item);
            Add(item);
            ScrollContentParentMasked.AddChild(item.View);
            item.DragStarted += itemDragStarted;
            item.DragEnded += itemDragEnded;

            // left to right from the side padding; a uniform slot is as wide as the widest item so far
            RectangleF bounds = item.ItemClip.GetBounds(item.View);
            float slotWidth = bounds.Width;
            if (spacingMethod == ItemSpacingMethod.Uniform)
            {
                widestItem = Math.Max(widestItem, bounds.Width);
                slotWidth = widestItem;
            }
            // With padding 10, spacing 5 and Uniform, a first item 40 wide with bounds left -20
            // goes to x 30 and nextItemLeft becomes 55; a second item 30 wide with left -15 is
            // centred in a 40 slot at x 75, leaving nextItemLeft at 100.
            item.View.Position = new PointF(nextItemLeft + (slotWidth - bounds.Width) / 2 - bounds.Left, itemY);
            nextItemLeft += slotWidth + itemSpacing;

            // Extent is the right edge of the last slot plus the side padding; in the example
            // above 100 - 5 + 10 = 105.
            ScrollBehaviour.SetExtent(new SizeF(nextItemLeft - itemSpacing + itemSidePadding, viewSize.Height), viewSize);
        }

        public void ChangeState(TrayState state)
        {
            // A running slide is cancelled first so the new state's slide does not run against it.
            if (slideTween != null)
            {
                TweenManager.CancelTween(slideTween);
                slideTween = null;
            }

            State = state;

            switch (state)
            {
                case TrayState.Hidden:
                    // Hidden jumps straight off stage with no tween; it is also where a finished
                    // Hiding slide ends.
                    View.Position = offStagePosition;
                    break;
                case TrayState.Revealing:
                    // Only Revealing calls HighlightTrayItems on arrival; MoveToChosen makes the
                    // same slide without it.
                    slideTween = Tween(View, new { X = defaultPosition.X, Y = defaultPosition.Y }, EasingFuncs.SinEaseOut(SlideFrames), completed: () =>
                    {
                        HighlightTrayItems();
                        ChangeState(TrayState.Opened);
                    });
                    break;
                case TrayState.MoveToChosen:
                    slideTween = Tween(View, new { X = defaultPosition.X, Y = defaultPosition.Y }, EasingFuncs.SinEaseOut(SlideFrames), completed: () =>
                    {
                        ChangeState(TrayState.Opened);
                    });
                    break;
                case TrayState.Hiding:
                    slideTween = Tween(View, new { X = offStagePosition.X, Y = offStagePosition.Y }, EasingFuncs.SinEaseIn(SlideFrames), completed: () =>
                    {
                        ChangeState(TrayState.Hidden);
                    });
                    break;
            }
        }

        /// <summary>
        /// Draws the player's attention to the items, once the tray is first revealed.
        /// </summary>
        public virtual void HighlightTrayItems()
        {
        }

        /// <summary>
        /// Only the horizontal scroll is applied.
        /// </summary>
        protected virtual void onScroll(ScrollBehaviour behaviour)
        {
            ScrollContentParentMasked.X = behaviour.Scroll.X;
        }

        // while an item is dragged out of the tray, the tray stays where it was when the finger went down
        private bool scrollEnabledBeforeDrag;
        private PointF scrollAtTouchDown;

        private void itemDragStarted(TrayItem item)
        {
            // Keeps the enabled flag so the end of the drag restores it rather than forcing
            // scrolling on.
            scrollEnabledBeforeDrag = ScrollBehaviour.Enabled;
            ScrollBehaviour.Enabled = false;
            ScrollBehaviour.Reset();
            // Reset and then the value from touch down undo any sideways scroll the finger made
            // before the drag threshold was crossed.
            ScrollBehaviour.Scroll = scrollAtTouchDown;
        }

        private void itemDragEnded(TrayItem item, bool itemEnabled)
        {
            // The itemEnabled argument plays no part here.
            ScrollBehaviour.Enabled = scrollEnabledBeforeDrag;
        }
    }
}
