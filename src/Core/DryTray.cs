using System;
using System.Collections.Generic;
using Millipede.Core;
using TK421;
using OpenTK;
using Point = System.Drawing.Point;
using PointF = System.Drawing.PointF;
using Size = System.Drawing.Size;
using System.Drawing;


namespace App1.Core
{
	public class DryTray : Tray
	{
		GameScene gameScene;
		private Dictionary<DryItem, DisplayObject> shadows;

		public DryTray(GameScene gameScene, DisplayObject sourceClip, DisplayObject itemDragParent, PointF defaultPosition, PointF offStagePosition, SizeF viewSize, float itemSidePadding, float itemSpacing, float itemY) : base(defaultPosition, offStagePosition, viewSize, itemSidePadding, itemSpacing, itemY, Tray.ItemSpacingMethod.Uniform)
		{
			this.gameScene = gameScene;

			DisplayObject background = sourceClip["background"];
			// Stretches the background to the screen width plus 40 so it overhangs both edges.
			background.ScaleX = ((graphicsEngine.Screen.Width + 40f) / background.GetBounds(null).Width);

			View.InsertChildAt(background, 0);

			ImageDisplayObject backgroundImage = Food.GetFirstImageDisplayObject(background);
			if (backgroundImage != null)
			{
				backgroundImage.ShrinkUVs(4);
			}

			List<DisplayObject> children = Tray.FindAndXSortChildren(sourceClip, "item");
			this.shadows = new Dictionary<DryItem, DisplayObject>();

			foreach (DisplayObject child in children)
			{
				DryItem item = new DryItem(child, itemDragParent);
				// add some extra behavior to items
				item.DragMoved += itemDragMoved;
				item.DragEnded += itemDragEnded;
				// add item to tray
				this.AddItem(item);
				// load shadow shapes
				DisplayObject shadow = graphicsEngine.LibraryManager.LoadFromTemplate("Item" + item.Type.ToString() + "Normal");
				// shadow them
				ImageDisplayObject itemImage = Food.GetFirstImageDisplayObject(shadow);
				// COLOUR/fill shader
				Shader shader = graphicsEngine.EffectManager.LoadEffect("Shader.vsh", "ShaderFillColour.fsh", true);
				// set fill colour
				shader.SetUniform("tex0", itemImage.Texture);
				shader.SetUniform("colour", new Vector4(0.847f, 0.796f, 0.7764f, 1));
				itemImage.Shader = shader;
				// position correctly
				shadow.Position = MilliMath.Add(item.View.Position, this.getShadowOffset(item.Type));
				shadow.Scale = child.Scale;
				// insert below items
				this.ScrollContentParentMasked.InsertChildAt(shadow, 0);

				// save so that we can move and scale the shadows as the items move around
				this.shadows.Add(item, shadow);
			}

			// don't use the mask
			this.ScrollContentParentMasked.MaskObject = null;
		}

		#region Tray item drag behavior

		void itemDragMoved(TrayItem i)
		{
			DryItem item = i as DryItem;

			// Only items above the bench line are reported as items of interest.
			if (item.ItemClip.Y < WorkSpace.BenchStartsAtY)
			{
				gameScene.Boffo.AddItemOfInterest(item.View);
			}
			else {
				gameScene.Boffo.RemoveItemOfInterest(item.View);
			}
		}

		void itemDragEnded(TrayItem i, bool itemEnabled)
		{
			DryItem item = i as DryItem;

			// Disabled items and items dropped below the tray's Y return before any hit test.
			if (!itemEnabled)
			{
				// return to tray position
				item.ChangeState(TrayItem.TrayItemState.ScrollPosning);
			}
			else if (item.ItemClip.Y > this.View.Position.Y)
			{
				// return to tray position
				item.ChangeState(TrayItem.TrayItemState.ScrollPosning);
			}
			else if (gameScene.WorkSpace.DryStation.HitTestDryStation(item) == DryStation.DryStationHitResult.HitChoppingBoard)
			{
				// tell food
				gameScene.WorkSpace.Food.AddDryItem(item);
				// hand over to food, onScroll will remove the translated view
				// so we can assume on pos
				item.ChangeState(TrayItem.TrayItemState.OnBench);
			}
			else if (item.ItemClip.Y < this.View.Position.Y && gameScene.Boffo.HitTestBoffo(item.ItemClip.LocalToGlobal(MilliMath.Center(item.ItemClip.GetBounds(null)))) == Boffo.BoffoHitResult.HitWithMouthOpen)
			{
				float itemClipScale = item.ItemClip.Scale;

				// The clip shrinks to 80% over 6 frames after a 6 frame delay, then its scale is
				// restored before the OnBench hand-over.
				Tween(item.ItemClip, new { ScaleX = item.ItemClip.ScaleX * 0.8f, ScaleY = item.ItemClip.ScaleY * 0.8f }, EasingFuncs.Linear(6), delay: 6,
					completed: () =>
				{
					item.ItemClip.Scale = itemClipScale;
					// hand over to food, onScroll will remove the translated view
					// so we can assume on pos
					item.ChangeState(TrayItem.TrayItemState.OnBench);
					});

				gameScene.Boffo.Eat(DryItem.BoffoEatingAction(item.Type), DryItem.BoffoEatingReaction(item.Type));
			}
			else if (item.ItemClip.Y < this.View.Position.Y && gameScene.Boffo.HitTestBoffo(item.ItemClip.LocalToGlobal(MilliMath.Center(item.ItemClip.GetBounds(null)))) == Boffo.BoffoHitResult.HitWithMouthClosed)
			{
				// return to scroll position
				item.ChangeState(TrayItem.TrayItemState.ScrollPosning);
			}
			else {
				// return to tray position
				item.ChangeState(TrayItem.TrayItemState.ScrollPosning);
			}

			// Runs on every outcome, so a dropped item never stays an item of interest.
			gameScene.Boffo.RemoveItemOfInterest(item.View);
		}
		#endregion

		public override void HighlightTrayItems()
		{
			int counter = 0;
			// disable scolling for 'drawing of attention'
			this.ScrollBehaviour.Enabled = false;
			foreach (TrayItem item in this.TrayItems)
			{
				// disable and highlight each item, the perfoemn a lift and at the time of highes of the lift move it back
				item.Enabled = false;
				if (counter < 15)
				{
					// Only the first 15 items animate, each starting 15 frames after the previous
					// one, so the third item starts at frame 30.
					Dispatch.InFrames(counter * 15, () =>
					{
						item.Tween(item.ItemClip, new { Y = item.ItemClip.Y - 20 }, EasingFuncs.Parabola(40),
							completed: () => {
								item.Enabled = true;
								// check if the last then return our scrolling
								if(this.TrayItems.IndexOf(item) == this.TrayItems.Count - 1) { ScrollBehaviour.Enabled = true; }
							});
					});
				}
				counter++;
			}
		}


		protected override void onScroll(ScrollBehaviour behaviour)
		{
			base.onScroll(behaviour);
		}
		public override void Update()
		{
			base.Update();

			foreach (DryItem item in this.shadows.Keys)
			{
				DisplayObject shadow = this.shadows[item];

				float diff = MilliMath.Length(item.ItemClip.Position);
				// Once the clip is reparented off its view, its position is no longer relative to
				// the tray slot, so travel is measured from ItemStartPosition instead.
				if (item.ItemClip.Parent != item.View)
				{
					// we are on the bench!
					diff = MilliMath.Length(MilliMath.Subtract(item.ItemClip.Position, item.ItemStartPosition));
				}

				// Alpha is 1 up to 0.1 units of travel and falls linearly to 0 at 12.1 units; a
				// travel of 6.1 gives 0.5.
				float alpha = 1 - MilliMath.Clamp((diff - 0.1f) / 12f, 0, 1);
				shadow.Alpha = alpha;
				// Alpha 1 keeps the shadow at the item's own scale (0.5 * scale / 0.5); alpha 0
				// shrinks it to 0.9 of the item's scale.
				shadow.Scale = (0.45f + (0.05f * alpha)) * (item.ItemClip.Scale / 0.5f);
			}
		}


		PointF getShadowOffset(DryItem.DryItemType type)
		{
			switch (type)
			{
				case DryItem.DryItemType.Cheese:
					return new PointF(4, 4);
				case DryItem.DryItemType.Chocolate:
					return new PointF(4, 4);
				case DryItem.DryItemType.Noodles:
					return new PointF(2, 2);
			}
			// Types without a case get an offset of 4, 2.
			return new PointF(4, 2);
		}
	}
}
