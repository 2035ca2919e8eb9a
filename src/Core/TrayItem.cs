/*
 * Moves one item's clip between a slot in its own view and a free drag under a separate parent. A
 * touch counts only if it begins while the item is InTray; once it has moved past the threshold it
 * either becomes a drag, if mostly upward, or is given up so the tray scrolls. While dragging, the
 * clip follows the finger with a fixed grab offset, DragStarted firing once and DragMoved on every
 * move, and lifting the finger raises DragEnded with Enabled. The owner then calls ChangeState:
 * the return states tween the clip back to its slot before reattaching it, and the used states
 * reattach it at once and regrow it from RespawnScaleFrom.
 */
using System;
using System.Drawing;
using Millipede.Core;
using TK421;

namespace App1.Core
{
    /// <summary>
    /// An item in a tray: touched, it grows; moved upward it leaves the tray and follows the finger in the
    /// drag parent; moved sideways it lets the tray scroll instead. Its tray decides where it goes after.
    /// </summary>
    public class TrayItem : AppNode
    {
        /// <summary>
        /// TweenToTray, ScrollPosning and Restore act alike in ChangeState, as do OnBench and
        /// InWorkSpace; Dragging is set only by onTouchMove and InTray by backInTray.
        /// </summary>
        public enum TrayItemState
        {
            InTray,
            Dragging,
            TweenToTray,
            ScrollPosning,
            Restore,
            OnBench,
            InWorkSpace
        }

        private const int ReturnFrames = 12;
        private const int RespawnFrames = 15;

        /// <summary>
        /// The clip's scale at construction, which every regrowth ends at.
        /// </summary>
        private float restScale;
        private float dragThreshold;
        /// <summary>
        /// Whether the current touch still belongs to the item; once false, the remaining moves and
        /// the release of that touch are ignored.
        /// </summary>
        private bool touched;
        /// <summary>
        /// Clip position minus finger position at the start of the drag, so the clip keeps the same
        /// point under the finger.
        /// </summary>
        private PointF grabOffset;
        private Tween returnTween;

        public TrayItem(DisplayObject itemClip, DisplayObject dragParent, float itemHeight, float dragThreshold)
        {
            ItemClip = itemClip;
            DragParent = dragParent;
            ItemHeight = itemHeight;
            this.dragThreshold = dragThreshold;
            Enabled = true;

            restScale = itemClip.Scale;
            PreviousScale = restScale;
            // With 0, a used item regrows from nothing unless the owner sets another fraction.
            RespawnScaleFrom = 0f;

            View.AddChild(itemClip);
            itemClip.Position = PointF.Empty;

            TouchArea touchArea = AddTouchArea(itemClip);
            touchArea.OnTouchDown += onTouchDown;
            touchArea.OnTouchMove += onTouchMove;
            touchArea.OnTouchUp += onTouchUp;
            // A cancelled touch ends the same way as a lifted finger.
            touchArea.OnTouchCancel += onTouchUp;
        }

        public event Action<TrayItem> DragStarted;
        public event Action<TrayItem> DragMoved;
        public event Action<TrayItem, bool> DragEnded;

        public DisplayObject ItemClip { get; private set; }
        public DisplayObject DragParent { get; private set; }
        public bool Enabled { get; set; }
        public TrayItemState State { get; private set; }
        public Tween ScaleTween { get; set; }
        public float PreviousScale { get; set; }
        public float RespawnScaleFrom { private get; set; }
        public PointF ItemStartPosition { get; private set; }
        public PointF DragOffset { get; set; }
        public float ItemHeight { get; private set; }

        public virtual void TouchOn()
        {
        }

        public virtual void TouchOff()
        {
        }

        public void ChangeState(TrayItemState state)
        {
            State = state;

            switch (state)
            {
                case TrayItemState.TweenToTray:
                case TrayItemState.ScrollPosning:
                case TrayItemState.Restore:
                    // The clip rests at the view's origin, so home is that origin in the drag
                    // parent's coordinates; it is taken once, and the tween does not follow the
                    // slot if it moves during the return.
                    PointF home = DragParent.GlobalToLocal(View.LocalToGlobal(0, 0));
                    returnTween = Tween(ItemClip, new { X = home.X, Y = home.Y }, EasingFuncs.SinEaseOut(ReturnFrames), completed: () =>
                    {
                        returnTween = null;
                        backInTray();
                    });
                    break;
                case TrayItemState.OnBench:
                case TrayItemState.InWorkSpace:
                    // the item was used: a new one grows in its place
                    backInTray();
                    // A still running scale tween is cancelled so it does not fight the regrowth.
                    if (ScaleTween != null)
                    {
                        TweenManager.CancelTween(ScaleTween);
                    }
                    // With restScale 0.8 and RespawnScaleFrom 0 the clip starts at scale 0 and
                    // grows to 0.8 over 15 frames, overshooting slightly on the way as back easing
                    // does.
                    ItemClip.Scale = restScale * RespawnScaleFrom;
                    PreviousScale = restScale;
                    ScaleTween = Tween(ItemClip, new { Scale = restScale }, EasingFuncs.BackEaseOut(RespawnFrames));
                    break;
            }
        }

        /// <summary>
        /// Also cancels a return tween when a used state puts the clip back before it arrives.
        /// </summary>
        private void backInTray()
        {
            if (returnTween != null)
            {
                TweenManager.CancelTween(returnTween);
                returnTween = null;
            }
            View.AddChild(ItemClip);
            ItemClip.Position = PointF.Empty;
            State = TrayItemState.InTray;
        }

        private void onTouchDown(TouchArea touchArea)
        {
            // A touch that starts while the item is away or returning is ignored for its whole
            // length.
            touched = State == TrayItemState.InTray;
            if (touched)
            {
                TouchOn();
            }
        }

        private void onTouchMove(TouchArea touchArea)
        {
            if (!touched)
            {
                return;
            }

            PointF touch = DragParent.GlobalToLocal(ItemClip.LocalToGlobal(touchArea.TouchPosition.Value));
            if (State == TrayItemState.InTray)
            {
                PointF distance = touchArea.DragDistance.Value;
                // Below the threshold nothing happens, so small jitters neither drag nor scroll.
                if (distance.Length() < dragThreshold)
                {
                    return;
                }
                // A drag needs an upward (negative Y) move more than a third of the sideways one:
                // a distance of 10, -20 gives 60 > 10 and drags, while 10, -3 gives 9 <= 10 and
                // scrolls, as does any downward move.
                if (-distance.Y * 3 <= Math.Abs(distance.X))
                {
                    // a sideways move scrolls the tray
                    touched = false;
                    // With touched cleared, lifting this finger raises no DragEnded.
                    TouchOff();
                    return;
                }

                PointF clipPosition = DragParent.GlobalToLocal(ItemClip.LocalToGlobal(0, 0));
                DragParent.AddChild(ItemClip);
                // Keeps the clip on the same screen spot while it changes parent.
                ItemClip.Position = clipPosition;
                ItemStartPosition = clipPosition;
                grabOffset = clipPosition.Subtract(touch);
                State = TrayItemState.Dragging;
                if (DragStarted != null)
                {
                    DragStarted(this);
                }
            }

            // Later moves find State at Dragging and come straight here.
            ItemClip.Position = touch.Add(grabOffset);
            if (DragMoved != null)
            {
                DragMoved(this);
            }
        }

        private void onTouchUp(TouchArea touchArea)
        {
            if (!touched)
            {
                return;
            }
            touched = false;
            TouchOff();
            // A touch that never became a drag ends with TouchOff alone; listeners receive Enabled
            // and decide where the item goes.
            if (State == TrayItemState.Dragging)
            {
                if (DragEnded != null)
                {
                    DragEnded(this, Enabled);
                }
            }
        }
    }
}
