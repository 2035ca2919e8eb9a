/*
 * Builds the scrolling tray of condiments and turns drags over the plate into decoration. The
 * constructor stretches the background and creates one DecorationItem per "item" child with a
 * coloured shadow behind it. It also subscribes the tray to each item's drag events. While
 * dragging, itemDragMoved hit-tests the plate, plays a per-family sound and converts the drag
 * point into the decoration layer's space. It then calls SpawnParticle with the step direction.
 * Update tilts the dragged item upside down, eases the others back and fades each shadow as its
 * item leaves its rest spot. draggingItem and prevPos are the state shared between the drag
 * handlers and Update.
 */
using System;
using System.Collections.Generic;
using TK421;
using Millipede.Core;
using System.Drawing;
using System.Collections;

namespace App1.Core
{
    public class DecorationTray : Tray
    {
        private GameScene gameScene;

        /// <summary>
        /// Maps each item to the coloured copy drawn behind it; Update walks it every frame.
        /// </summary>
        Dictionary<DecorationItem, DisplayObject> shadows;


        public DecorationTray(GameScene gameScene, DisplayObject sourceClip, DisplayObject itemDragParent, PointF defaultPosition, PointF offStagePosition, SizeF viewSize, float itemSidePadding, float itemSpacing, float itemY)
            : base(defaultPosition, offStagePosition, viewSize, itemSidePadding, itemSpacing, itemY, ItemSpacingMethod.Body)
        {
            this.gameScene = gameScene;

            DisplayObject background = sourceClip["background"];
            // Widens the background to the screen width plus 40 units. For a 1024-wide screen and
            // 512-wide bounds, ScaleX becomes 2.08.
            background.ScaleX = (this.graphicsEngine.Screen.Width + 40) / background.GetBounds().Width;
            View.InsertChildAt(background, 0);

            ImageDisplayObject image = Food.GetFirstImageDisplayObject(background);
            if (image != null)
            {
                image.ShrinkUVs(4);
            }

            // Each matched child becomes a tray item in the order returned here.
            List<DisplayObject> items = FindAndXSortChildren(sourceClip, "item");
            this.shadows = new Dictionary<DecorationItem, DisplayObject>();

            foreach (DisplayObject itemClip in items)
            {
                DecorationItem item = new DecorationItem(itemClip, itemDragParent);
                item.DragStarted += this.itemDragStarted;
                item.DragMoved += this.itemDragMoved;
                item.DragEnded += this.itemDragEnded;
                this.AddItem(item);

                DisplayObject shadow = this.graphicsEngine.LibraryManager.LoadFromTemplate("Item" + item.Type.ToString());
                ImageDisplayObject shadowImage = Food.GetFirstImageDisplayObject(shadow);
                // Each shadow gets its own shader instance, so its texture uniform points at its
                // own item image, with one fixed colour uniform for all.
                Shader shader = this.graphicsEngine.EffectManager.LoadEffect("Shader.vsh", "ShaderFillColour.fsh", true);
                shader.SetUniform("tex0", shadowImage.Texture);
                shader.SetUniform("colour", new OpenTK.Vector4(0.847f, 0.796f, 0.7764f, 1.0f));     // 216,203,198
                shadowImage.Shader = shader;
                // Offset 4 right and 2 down from the item at the clip's scale, and inserted at
                // index 0 so it draws under every item.
                shadow.Position = MilliMath.Add(item.View.Position, new PointF(4.0f, 2.0f));
                shadow.Scale = itemClip.Scale;
                this.ScrollContentParentMasked.InsertChildAt(shadow, 0);

                shadows.Add(item, shadow);
            }

            // Clears the mask on the scrolling content once all items and shadows are placed.
            ScrollContentParentMasked.MaskObject = null;
        }

        public override void HighlightTrayItems()
        {
            int index = 0;

            
            // Scrolling and every item stay disabled while the hop plays; each item is re-enabled
            // only when its own hop tween completes.
            this.ScrollBehaviour.Enabled = false;
            foreach (TrayItem item in TrayItems)
            {
                item.Enabled = false;

                // Only the first 15 items are scheduled, 15 frames apart, so item 3 starts at
                // frame 45; each tweens its Y toward 20 units up with the Parabola easing.
                if (index < 15)
                {
                    this.Dispatch.InFrames(index * 15, () =>
                    {
                        item.Tween(item.ItemClip, new { y = item.ItemClip.Y - 20 }, EasingFuncs.Parabola(40), RepeatMode.NormalRepeatMode, 0, null, null, () =>
                        {
                            item.Enabled = true;
                            // Scrolling is switched back on only when the tween of the last item
                            // in TrayItems completes.
                            if(TrayItems.IndexOf(item) == TrayItems.Count - 1) {
                                this.ScrollBehaviour.Enabled = true;    
                            }
                        });
                    });
                }
                index++;
            }
        }


        DecorationItem draggingItem;

        void itemDragStarted(TrayItem i)
        {
            DecorationItem item = i as DecorationItem;

            draggingItem = item;

            // Seeds prevPos with the item's centre in the decoration layer parent's space, so the
            // first move yields a sensible direction.
            this.prevPos = MilliMath.Center(item.ItemClip.GetBounds(this.gameScene.WorkSpace.DecorationLayer.Parent));

            // The Shown flags on the decorating station make each hint appear once: on the first
            // sauce drag and on the first shaker drag.
            if (DecorationItem.IsSauce(item.Type) && this.gameScene.WorkSpace.DecoratingStation.ShownSaucesGesture == false)
            {
                this.gameScene.WorkSpace.DecoratingStation.ShownSaucesGesture = true;
                this.gameScene.ShowGestureHint(Station.ToolMode.Sauces);
            }
            if (DecorationItem.IsShaker(item.Type) && this.gameScene.WorkSpace.DecoratingStation.ShownShakersGesture == false)
            {
                this.gameScene.WorkSpace.DecoratingStation.ShownShakersGesture = true;
                this.gameScene.ShowGestureHint(Station.ToolMode.Shakers);
            }
        }


        /// <summary>
        /// Last spawn point, in decoration-layer parent space. It only advances on moves that hit
        /// the plate, so after leaving and re-entering the plate the next direction spans the gap.
        /// </summary>
        PointF prevPos;

        void itemDragMoved(TrayItem i)
        {
            // Drags do nothing unless the decorating station is the active one and its tool mode
            // is on.
            if (this.gameScene.WorkSpace.ActiveStation.Type != Station.StationType.Decorating)
                return;

            if (this.gameScene.WorkSpace.DecoratingStation.ToolModeActive == false) 
                return;

            DecorationItem item = i as DecorationItem;
            DecoratingStation.PlateHitResult hitResult = this.gameScene.WorkSpace.DecoratingStation.HitTestPlate(item);

            if (hitResult != DecoratingStation.PlateHitResult.None)
            {
                // Each family has its own play method and flag, so sounds of different families
                // can overlap, but one family never restarts while its routine runs.
                if (item.Type == DecorationItem.DecorationItemType.BBQSauce ||
                    item.Type == DecorationItem.DecorationItemType.Mustard ||
                    item.Type == DecorationItem.DecorationItemType.TomatoSauce)
                {
                    this.playSauceSound();
                }
                else if (item.Type == DecorationItem.DecorationItemType.Toothpaste)
                {
                    this.playToothpasteSound();
                }
                else if (item.Type == DecorationItem.DecorationItemType.Salt ||
                    item.Type == DecorationItem.DecorationItemType.Pepper)
                {
                    this.playSaltPepperSound();
                }
                else if (item.Type == DecorationItem.DecorationItemType.Sprinkles)
                {
                    this.playSprinklesSound();
                }

                // The drag-offset point on the clip, taken to global space and then into the layer
                // parent's space, is where particles are placed.
                PointF pos = item.ItemClip.LocalToGlobal(item.DragOffset);
                pos = this.gameScene.WorkSpace.DecorationLayer.Parent.GlobalToLocal(pos);

                PointF dir = MilliMath.Subtract(pos, this.prevPos);
                this.prevPos = pos;

                item.SpawnParticle(pos, dir, this.gameScene.WorkSpace.DecorationLayer);
                // Flags the layer as mutated and the food as decorated, then tells the station
                // which type was applied.
                this.gameScene.WorkSpace.DecorationLayerMutated = true;
                this.gameScene.WorkSpace.Food.HasDecoration = true;

                this.gameScene.WorkSpace.DecoratingStation.AddedDecorationType(item.Type);
            }
        }


        void itemDragEnded(TrayItem i, bool itemEnabled)
        {
            // Stopping all four sounds and clearing their flags lets the next drag start a sound
            // at once. A routine still waiting later sets its flag false again, which changes
            // nothing.
            this.audioEngine.ClearSound("sfx.decorate.sauce");
            this.audioEngine.ClearSound("sfx.decorate.toothpaste");
            this.audioEngine.ClearSound("sfx.decorate.saltpepper");
            this.audioEngine.ClearSound("sfx.decorate.sprinkles");
            this.sauceSoundPlaying = false;
            this.toothpasteSoundPlaying = false;
            this.saltPepperSoundPlaying = false;
            this.sprinklesSoundPlaying = false;
            
            DecorationItem item = i as DecorationItem;
            item.ChangeState(TrayItem.TrayItemState.Restore);

            this.draggingItem = null;
        }


        bool sauceSoundPlaying;

        /// <summary>
        /// Starts the routine only when the flag is clear, so repeated moves do not stack the same
        /// sound.
        /// </summary>
        void playSauceSound()
        {
            if (!this.sauceSoundPlaying)
            {
                this.AddCoroutine(this.sauceSoundRoutine());
            }
        }

        IEnumerator<IYield> sauceSoundRoutine()
        {
            this.sauceSoundPlaying = true;

            // Waits for the value PlaySFX returns plus 0.1 seconds before the same sound may start
            // again.
            yield return Coroutine.YieldForSeconds(this.gameScene.PlaySFX("sfx.decorate.sauce") + 0.1f);

            this.sauceSoundPlaying = false;
        }


        bool toothpasteSoundPlaying;

        void playToothpasteSound()
        {
            if (!this.toothpasteSoundPlaying)
            {
                this.AddCoroutine(this.toothpasteSoundRoutine());
            }
        }

        IEnumerator<IYield> toothpasteSoundRoutine()
        {
            this.toothpasteSoundPlaying = true;

            yield return Coroutine.YieldForSeconds(this.gameScene.PlaySFX("sfx.decorate.toothpaste") + 0.1f);

            this.toothpasteSoundPlaying = false;
        }


        bool saltPepperSoundPlaying;

        void playSaltPepperSound()
        {
            if (!this.saltPepperSoundPlaying)
            {
                this.AddCoroutine(this.saltPepperSoundRoutine());
            }
        }

        IEnumerator<IYield> saltPepperSoundRoutine()
        {
            this.saltPepperSoundPlaying = true;

            yield return Coroutine.YieldForSeconds(this.gameScene.PlaySFX("sfx.decorate.saltpepper") + 0.1f);

            this.saltPepperSoundPlaying = false;
        }


        bool sprinklesSoundPlaying;

        void playSprinklesSound()
        {
            if (!this.sprinklesSoundPlaying)
            {
                this.AddCoroutine(this.sprinklesSoundRoutine());
            }
        }

        IEnumerator<IYield> sprinklesSoundRoutine()
        {
            this.sprinklesSoundPlaying = true;

            yield return Coroutine.YieldForSeconds(this.gameScene.PlaySFX("sfx.decorate.sprinkles") + 0.1f);

            this.sprinklesSoundPlaying = false;
        }


        public override void Update()
        {
            base.Update();

            foreach (TrayItem item in this.TrayItems)
            {
                if (item == this.draggingItem)
                {
                    // Each frame covers 27% of the remaining way. The dragged item's offset heads
                    // to half its height above the touch, and its rotation heads to π, turning it
                    // upside down to pour. For ItemHeight 80 the offset's Y goes 0, -10.8, -18.7.
                    item.DragOffset = MilliMath.Lerp(item.DragOffset, new PointF(0.0f, -(item.ItemHeight * 0.5f)), 0.27f);
                    item.ItemClip.Rotation = MilliMath.LerpRadians(item.ItemClip.Rotation, (float)(Math.PI), 0.27f);
                }
                else
                {
                    // Other items ease their offset and rotation back to zero at the same rate.
                    item.DragOffset = MilliMath.Lerp(item.DragOffset, PointF.Empty, 0.27f);
                    item.ItemClip.Rotation = MilliMath.LerpRadians(item.ItemClip.Rotation, 0.0f, 0.27f);
                }
            }


            foreach(DecorationItem item in this.shadows.Keys)
            {
                DisplayObject shadow = this.shadows[item];
                // While the clip sits in its view, its distance from the view's origin is used;
                // once reparented for dragging, its distance from ItemStartPosition is used
                // instead.
                float distance = MilliMath.Length(item.ItemClip.Position);

                if (item.ItemClip.Parent != item.View)
                {
                    distance = MilliMath.Length(MilliMath.Subtract(item.ItemClip.Position, item.ItemStartPosition));
                }

                // mod is 1 up to 0.1 units away and 0 from 12.1 units on. At 6.1 the alpha is 0.5
                // and the shadow scale is 0.95 times the clip's scale.
                float mod = 1.0f - MilliMath.Clamp((distance - 0.1f) / 12.0f, 0.0f, 1.0f);

                shadow.Alpha = mod;
                shadow.Scale = (0.9f + (0.1f * mod)) * item.ItemClip.Scale;
            }
        }

        protected override void onScroll(ScrollBehaviour behaviour)
        {
            base.onScroll(behaviour);
        }
    }
}
