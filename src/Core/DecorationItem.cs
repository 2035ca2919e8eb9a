/*
 * Models one draggable condiment in the decorating tray and paints what it pours onto a
 * render-texture layer. The type is parsed from the clip name at construction. The type decides
 * whether particles behave as liquid (three small blobs per step, grown by a tween before being
 * baked in) or as drops (one jittered blob baked in at once). Callers call StartNewStream when a
 * new stroke begins, then SpawnParticle for each move. The first call of a stream only records the
 * position, so later calls have a previous point to orient against. TouchOn and TouchOff share
 * ScaleTween and PreviousScale to grow the clip to 1.25 and bring it back.
 */
using System;
using TK421;
using System.Drawing;
using Millipede.Core;

namespace App1.Core
{
    public class DecorationItem : TrayItem
    {
        public enum DecorationItemType
        {
            None,

            TomatoSauce,
            BBQSauce,
            Mustard,
            Toothpaste,

            Salt,
            Pepper,
            Sprinkles,
        }

        public enum ParticleBehaviour
        {
            None,

            Liquid,
            Drop,
        }


        /// <summary>
        /// True for the four squeeze-bottle types; the tray uses it to pick the sauce gesture hint.
        /// </summary>
        public static bool IsSauce(DecorationItemType type)
        {
            switch (type)
            {
                case DecorationItemType.TomatoSauce:
                case DecorationItemType.BBQSauce:
                case DecorationItemType.Mustard:
                case DecorationItemType.Toothpaste:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True for Salt, Pepper and Sprinkles; None and the sauces give false.
        /// </summary>
        public static bool IsShaker(DecorationItemType type)
        {
            switch (type)
            {
                case DecorationItemType.Salt:
                case DecorationItemType.Pepper:
                case DecorationItemType.Sprinkles:
                    return true;
            }

            return false;
        }


        public DecorationItemType Type { get; private set; }

        /// <summary>
        /// The four sauce types pour as Liquid; every other type, None included, falls through to
        /// Drop.
        /// </summary>
        public ParticleBehaviour Behaviour
        {
            get
            {
                if (this.Type == DecorationItemType.TomatoSauce || 
                    this.Type == DecorationItemType.BBQSauce ||
                    this.Type == DecorationItemType.Mustard ||
                    this.Type == DecorationItemType.Toothpaste)
                {
                    return ParticleBehaviour.Liquid;
                }

                return ParticleBehaviour.Drop;
            }
        }


        public DecorationItem(DisplayObject itemClip, DisplayObject dragParent) : base(itemClip, dragParent, 26.0f, 6.5f)
        {
            // Drops the first four characters of the clip name and parses the rest as a member
            // name, so a clip named with a four-character prefix followed by "Mustard" becomes
            // Mustard. A remainder that matches no member makes Enum.Parse throw, and a name
            // shorter than four characters makes Substring throw.
            String name = itemClip.Name.Substring(4);
            this.Type = (DecorationItemType)Enum.Parse(typeof(DecorationItemType), name);
        }


        /// <summary>
        /// firstPosSet and previousPos track the last spawn point of the current stroke;
        /// StartNewStream clears only the flag.
        /// </summary>
        bool firstPosSet = false;
        PointF previousPos = PointF.Empty;

        public void StartNewStream()
        {
            this.firstPosSet = false;
        }

        public void SpawnParticle(PointF pos, PointF direction, RenderTextureDisplayObject decorationLayer)
        {
            // Movement since the previous call; only the Toothpaste rotation uses it, and on a
            // stream's first call nothing is spawned, so its stale value is never used.
            PointF vector = MilliMath.Subtract(pos, this.previousPos);

            if (this.firstPosSet)
            {
                switch (this.Behaviour)
                {
                    case ParticleBehaviour.Liquid:
                        {
                            // With count 3, i/(count-1) is 0, 0.5 and 1, so the blobs sit 0, 5 and
                            // 10 units behind pos along the normalised direction, filling the gap
                            // between samples.
                            int count = 3;

                            direction = MilliMath.Normalised(direction);

                            for (int i = 0; i < count; ++i)
                            {
                                AnimatedDisplayObject anim = this.graphicsEngine.LibraryManager.LoadFromTemplate("Particle" + this.Type) as AnimatedDisplayObject;
                                anim.Name = this.Type.ToString();
                                // Toothpaste turns to follow the stroke: Atan2 gives the travel
                                // angle and the added quarter turn lines the sprite up with it.
                                // Other sauces get a random angle.
                                if(this.Type != DecorationItemType.Toothpaste)
                                    anim.Rotation = MilliMath.RandomFloat(0.0f, (float)Math.PI);
                                else
                                    anim.Rotation = (float)(Math.Atan2(vector.Y, vector.X) + (Math.PI / 2));
                                
                                anim.GotoAndStop(MilliMath.RandomInt(1, anim.TotalFrames + 1));             // TK421 default to frame 1 but ActionScript defaults to frame 0
                                anim.Position = MilliMath.Add(pos, MilliMath.Multiply(direction, -10.0f * (i / (float)(count - 1))));
                                // Starts at a quarter scale; animateLiquidParticle grows it to
                                // between 0.75 and 1.0.
                                anim.Scale = 0.25f;

                                // Added as a sibling of the layer so it is visible while it
                                // animates, before being baked into the texture.
                                decorationLayer.Parent.AddChild(anim);

                                this.animateLiquidParticle(anim, decorationLayer);
                            }
                        }
                        break;
                    case ParticleBehaviour.Drop:
                        {
                            AnimatedDisplayObject anim = this.graphicsEngine.LibraryManager.LoadFromTemplate("Particle" + this.Type) as AnimatedDisplayObject;
                            anim.Name = this.Type.ToString();
                            anim.Rotation = MilliMath.RandomFloat(0.0f, (float)Math.PI);
                            anim.GotoAndStop(MilliMath.RandomInt(1, anim.TotalFrames + 1));             // TK421 default to frame 1 but ActionScript defaults to frame 0
                            // Jitters each drop by up to 4 units on each axis so repeated shakes
                            // scatter.
                            anim.Position = MilliMath.Add(pos, new PointF(MilliMath.RandomFloat(-4.0f, 4.0f), MilliMath.RandomFloat(-4.0f, 4.0f)));

                            decorationLayer.Parent.AddChild(anim);
                            // Stamps the drop into the layer's texture straight away and detaches
                            // the display object, so nothing stays on the display list after this
                            // call.
                            decorationLayer.RenderObjectToTexture(anim);
                            anim.RemoveFromParent();
                        }
                        break;
                }
            }

            // Set after the switch so that the first call of a stream only seeds previousPos.
            this.firstPosSet = true;
            this.previousPos = pos;
        }

        private void animateLiquidParticle(AnimatedDisplayObject particle, RenderTextureDisplayObject decorationLayer)
        {
            // When the grow tween ends, the blob is rendered into the texture and detached. This
            // is the same bake-then-discard step as for drops, but delayed.
            this.Tween(particle, new { scale = MilliMath.RandomFloat(0.75f, 1.0f), alpha = 1.0f }, EasingFuncs.SinEaseOut(10), RepeatMode.NormalRepeatMode, 0, null, null, () =>
            {
                decorationLayer.RenderObjectToTexture(particle);
                particle.RemoveFromParent();
                particle = null;
            });
        }


        public override void Dispose()
        {
            base.Dispose();
        }


        public override void TouchOn()
        {
            // Finishing and cancelling an unfinished tween, then resetting to PreviousScale, means
            // the value captured next is the resting scale rather than a mid-tween or already
            // enlarged one.
            if (this.ScaleTween != null)
            {
                this.ScaleTween.Complete(); // ensure that the tween completes BEFORE the TweenManager is destroyed!
                this.TweenManager.CancelTween(this.ScaleTween);
                this.ScaleTween = null;

                this.ItemClip.Scale = this.PreviousScale;
            }

            this.PreviousScale = this.ItemClip.Scale;
            this.ScaleTween = this.Tween(this.ItemClip, new { scale = 1.25f }, EasingFuncs.SinEaseInOut(10), RepeatMode.NormalRepeatMode, 0, null, null);

            Console.WriteLine("TOUCH ON : State == " + this.State.ToString());
        }


        public override void TouchOff()
        {
            // Any running grow tween is finished and cancelled first, so the shrink starts from a
            // known state. The clip then eases back to the scale saved in TouchOn.
            base.TouchOff();

            if (this.ScaleTween != null)
            {
                this.ScaleTween.Complete();         // ensure tween adds an lib instance *before* we cancel it.
                this.TweenManager.CancelTween(this.ScaleTween);
                this.ScaleTween = null;
            }
       
            this.ScaleTween = this.Tween(this.ItemClip, new { scale = this.PreviousScale }, EasingFuncs.SinEaseInOut(10), RepeatMode.NormalRepeatMode, 0, null, null);

            Console.WriteLine("TOUCH OFF : State == " + this.State.ToString());
        }

    }
}
