// Stand-in for Millipede.Core's touch handling: touch areas, buttons and ScrollBehaviour, fed one
// finger in screen pixels by Engine.
using System;
using System.Collections.Generic;
using System.Drawing;
using TK421;

namespace Millipede.Core
{
    public class TouchArea
    {
        readonly RectangleF? rect;
        readonly float buffer;
        readonly List<TouchArea> precedence = new List<TouchArea>();
        PointF start, last;

        internal TouchArea(DisplayObject displayObject, RectangleF? rect, float buffer)
        {
            DisplayObject = displayObject;
            this.rect = rect;
            this.buffer = buffer;
            Enabled = true;
        }

        public event Action<TouchArea> OnTouchDown;
        public event Action<TouchArea> OnTouchMove;
        public event Action<TouchArea> OnTouchUp;
        public event Action<TouchArea> OnTouchCancel;

        internal DisplayObject DisplayObject { get; private set; }
        public bool Enabled { get; set; }
        public bool IsTouched { get; private set; }
        public PointF? TouchPosition { get; private set; }
        public PointF? DragDistance { get; private set; }

        public void GivePrecedenceToTouchArea(TouchArea other)
        {
            if (!precedence.Contains(other))
                precedence.Add(other);
        }

        public void RemovePrecedence(TouchArea other)
        {
            precedence.Remove(other);
        }

        internal bool Yields(ICollection<TouchArea> takers)
        {
            return precedence.Exists(takers.Contains);
        }

        // An enabled area on a visible object on stage, holding the point given in global space.
        internal bool Holds(PointF global, DisplayObject stage)
        {
            if (!Enabled)
                return false;
            var ancestor = DisplayObject;
            while (ancestor != stage)
            {
                if (ancestor == null || !ancestor.Visible)
                    return false;
                ancestor = ancestor.Parent;
            }
            return Contains(global);
        }

        internal bool Contains(PointF global)
        {
            var area = rect ?? DisplayObject.GetBounds(null).ExpandFromCenter(buffer);
            return area.Contains(DisplayObject.GlobalToLocal(global));
        }

        internal bool ContainsLastTouch()
        {
            return Contains(last);
        }

        internal void Down(PointF global)
        {
            start = global;
            IsTouched = true;
            moveTo(global);
            if (OnTouchDown != null)
                OnTouchDown(this);
        }

        internal void Move(PointF global)
        {
            moveTo(global);
            if (OnTouchMove != null)
                OnTouchMove(this);
        }

        internal void Up(PointF global)
        {
            moveTo(global);
            IsTouched = false;
            if (OnTouchUp != null)
                OnTouchUp(this);
        }

        void moveTo(PointF global)
        {
            last = global;
            TouchPosition = DisplayObject.GlobalToLocal(global);
            DragDistance = global.Subtract(start);
        }
    }

    // An area that calls its action on a tap (down and up inside) while Enabled.
    public class Button : IDisposable
    {
        readonly TouchArea area;
        readonly Action<Button> action;

        internal Button(TouchArea area, Action<Button> action)
        {
            this.area = area;
            this.action = action;
            area.OnTouchUp += up;
        }

        public DisplayObject DisplayObject { get { return area.DisplayObject; } }
        public bool Enabled { get { return area.Enabled; } set { area.Enabled = value; } }
        public bool DisableButtonSounds { get; set; }

        public void SetFrames(int upFrame, int downFrame)
        {
            var clip = DisplayObject as AnimatedDisplayObject;
            if (clip != null)
                clip.GotoAndStop(upFrame);
        }

        void up(TouchArea touchArea)
        {
            if (Enabled && touchArea.ContainsLastTouch())
                action(this);
        }

        public void Dispose()
        {
            IoC.Resolve<Engine>().Unregister(area);
        }
    }

    // Scrolls by dragging over a rectangle of a view, with stretch past the ends, fling, easing by
    // FlingLerp and paging. OnScroll fires each frame that Scroll changes.
    public class ScrollBehaviour : AppNode
    {
        SizeF content, page;
        PointF scroll, lastScroll, dragStart, velocity, target;
        bool touched, settling;
        int startPage;

        public ScrollBehaviour(DisplayObject view, RectangleF rect)
        {
            Enabled = true;
            FlingLerp = 0.1f;
            StretchScalar = 0.5f;
            TouchArea = AddTouchArea(view, rect);
            TouchArea.OnTouchDown += down;
            TouchArea.OnTouchMove += move;
            TouchArea.OnTouchUp += up;
            TouchArea.OnTouchCancel += up;
        }

        public event Action<ScrollBehaviour> OnScroll;
        public event Action<TouchArea> OnTouchMove;
        public event Action<TouchArea> OnTouchUp;

        public TouchArea TouchArea { get; private set; }
        public float FlingLerp { get; set; }
        public float FlingDistance { get; set; }
        public float StretchScalar { get; set; }
        public bool PagingEnabled { get; set; }
        public bool Enabled { get; set; }
        public bool UserScrolling { get; private set; }
        public PointF ScrollVelocity { get; private set; }

        public PointF Scroll
        {
            get { return scroll; }
            set
            {
                scroll = value;
                settling = false;
            }
        }

        public int TotalPages { get { return page.Width > 0 ? Math.Max(1, (int)(content.Width / page.Width)) : 1; } }

        public int CurrentPage
        {
            get { return page.Width > 0 ? Math.Max(0, Math.Min(TotalPages - 1, (int)Math.Round(-scroll.X / page.Width))) : 0; }
        }

        public void SetExtent(SizeF content, SizeF page)
        {
            this.content = content;
            this.page = page;
        }

        public void ScrollToPage(int pageIndex)
        {
            target = new PointF(-pageIndex * page.Width, scroll.Y);
            settling = true;
        }

        public void Reset()
        {
            settling = false;
            touched = false;
            UserScrolling = false;
        }

        PointF minimum { get { return new PointF(Math.Min(0, page.Width - content.Width), Math.Min(0, page.Height - content.Height)); } }

        void down(TouchArea area)
        {
            touched = Enabled;
            if (!touched)
                return;
            dragStart = scroll;
            velocity = PointF.Empty;
            startPage = CurrentPage;
            settling = false;
        }

        void move(TouchArea area)
        {
            if (!touched || !Enabled)
                return;
            var min = minimum;
            var drag = area.DragDistance.Value;
            var next = new PointF(stretch(dragStart.X + drag.X, min.X), stretch(dragStart.Y + drag.Y, min.Y));
            velocity = next.Subtract(scroll);
            scroll = next;
            UserScrolling = true;
            if (OnTouchMove != null)
                OnTouchMove(area);
        }

        float stretch(float value, float min)
        {
            if (min == 0)
                return 0;
            if (value > 0)
                return value * StretchScalar;
            if (value < min)
                return min + (value - min) * StretchScalar;
            return value;
        }

        void up(TouchArea area)
        {
            if (!touched)
                return;
            touched = false;
            if (UserScrolling)
            {
                var min = minimum;
                target = scroll.Add(velocity.Multiply(FlingDistance));
                target = new PointF(MilliMath.Clamp(target.X, min.X, 0), MilliMath.Clamp(target.Y, min.Y, 0));
                if (PagingEnabled && page.Width > 0)
                {
                    var nearest = (int)Math.Round(-target.X / page.Width);
                    nearest = Math.Max(Math.Max(0, startPage - 1), Math.Min(Math.Min(TotalPages - 1, startPage + 1), nearest));
                    target.X = -nearest * page.Width;
                }
                settling = true;
            }
            if (OnTouchUp != null)
                OnTouchUp(area);
        }

        public override void Update()
        {
            base.Update();
            if (!touched)
                UserScrolling = false;
            if (settling)
            {
                scroll = MilliMath.Lerp(scroll, target, FlingLerp);
                if (target.Subtract(scroll).Length() < 0.5f)
                {
                    scroll = target;
                    settling = false;
                }
            }
            ScrollVelocity = scroll.Subtract(lastScroll);
            lastScroll = scroll;
            if (ScrollVelocity != PointF.Empty && OnScroll != null)
                OnScroll(this);
        }
    }
}
