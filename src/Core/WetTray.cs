/*
 * Runs a scrolling tray of draggable kitchen items that the player drops onto the mixing bowl or
 * feeds to Boffo. The constructor builds one WetItem per "item" child of the source clip, wires
 * its drag events, and gives it a tinted shadow. Drag start and end switch the item's animation
 * frames, and drag moves tell Boffo whether to watch the item. Drag end hit-tests the drop point
 * and either sends the item back to the tray, adds it to the food, or dispenses it through
 * dispenseLiquidItem. Update fades and shrinks each shadow as its item moves away from its resting
 * spot.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using Millipede.Core;
using TK421;

namespace App1.Core
{
	public class WetTray : Tray
	{
		/// <summary>
		/// Chooses which point dispenseLiquidItem converts into the item's parent space before
		/// tweening the item there.
		/// </summary>
		private enum DispenseTarget
		{
			MixingBowl,
			BoffosMouth
		}

		private GameScene gameScene;
		/// <summary>
		/// Holds one shadow per item, filled only in the constructor; Update walks it every frame
		/// to fade and scale each shadow.
		/// </summary>
		private Dictionary<WetItem, DisplayObject> shadows;

		public WetTray (GameScene gameScene, DisplayObject sourceClip, DisplayObject itemDragParent, PointF defaultPosition, PointF offStagePosition, SizeF viewSize, float itemSidePadding, float itemSpacing, float itemY) : base(defaultPosition, offStagePosition, viewSize, itemSidePadding, itemSpacing, itemY, ItemSpacingMethod.ItemWidth)
		{
			this.gameScene = gameScene;

			DisplayObject background = sourceClip["background"];
			// Divides the target width (screen width plus 40) by the current bounds width, so a
			// 532-wide background on a 1024 screen gets ScaleX 1064/532 = 2.
			background.ScaleX = (graphicsEngine.Screen.Width + 40) / background.GetBounds(null).Width;
			// Index 0 puts the background behind everything else in the tray view.
			View.InsertChildAt(background, 0);

			ImageDisplayObject backgroundTextureClip = Food.GetFirstImageDisplayObject(background);
			if(backgroundTextureClip != null)
			{
				backgroundTextureClip.ShrinkUVs(4);
			}

			// Items are created and passed to AddItem in the order this list returns.
			List<DisplayObject> itemClips = Tray.FindAndXSortChildren(sourceClip, "item");

			shadows = new Dictionary<WetItem, DisplayObject>();

			foreach(DisplayObject itemClip in itemClips)
			{
				WetItem wetItem = new WetItem(itemClip, itemDragParent);
				wetItem.DragStarted += itemDragStarted;
				wetItem.DragMoved += itemDragMoved;
				wetItem.DragEnded += itemDragEnded;
				AddItem(wetItem);

				// The template name is "Item" followed by the enum name, so a Flour item loads
				// "ItemFlour".
				DisplayObject shadow = graphicsEngine.LibraryManager.LoadFromTemplate(string.Concat("Item", wetItem.Type));
				// The result is used without a null check, so every item template must contain an
				// image clip.
				ImageDisplayObject shadowTextureClip = Food.GetFirstImageDisplayObject(shadow);
				Shader shader = graphicsEngine.EffectManager.LoadEffect("Shader.vsh", "ShaderFillColour.fsh", true);
				shader.SetUniform("tex0", shadowTextureClip.Texture);
				shader.SetUniform("colour", new OpenTK.Vector4(0.847f, 0.796f, 0.7764f, 1f));
				shadowTextureClip.Shader = shader;
				// Offsets the shadow from the item's view by getShadowOffset: (3,3) for butter and
				// (4,2) for every other type.
				shadow.Position = MilliMath.Add(wetItem.View.Position, getShadowOffset(wetItem.Type));
				shadow.Scale = itemClip.Scale;
				// Index 0 of the scroll content puts every shadow beneath the items.
				ScrollContentParentMasked.InsertChildAt(shadow, 0);
				shadows.Add(wetItem, shadow);
			}

			ScrollContentParentMasked.MaskObject = null;
		}

		/// <summary>
		/// Turns off scrolling and every item, then bounces the first 15 items one after another,
		/// starting each 15 frames after the previous one, so the item at index 3 starts at frame
		/// 45. Each bounce re-enables its own item.
		/// </summary>
		public override void HighlightTrayItems ()
		{
			int i = 0;
			ScrollBehaviour.Enabled = false;
			foreach(TrayItem item in TrayItems)
			{
				item.Enabled = false;
				if(i < 15)
				{
					// Each lambda captures its own foreach item, so every delayed tween acts on
					// the right item.
					Dispatch.InFrames(i * 15, () => {
						item.Tween(item.ItemClip, new { Y = item.ItemClip.Y - 20 }, EasingFuncs.Parabola(40), RepeatMode.NoRepeat, 0, null, null, () => {
							item.Enabled = true;
							// The check uses the list index rather than the counter because the
							// completions run later. Scrolling comes back only when the last item
							// in TrayItems finishes.
							if(TrayItems.IndexOf(item) == TrayItems.Count - 1)
							{
								ScrollBehaviour.Enabled = true;
							}
						});
					});
				}
				++i;
			}
		}

		/// <summary>
		/// Plays the hold animation for the four pourable types. Any other type keeps its current
		/// frame. The cast requires the clip to be an AnimatedDisplayObject.
		/// </summary>
		private void itemDragStarted (TrayItem i)
		{
			WetItem wetItem = i as WetItem;

			if(wetItem.Type == WetItem.WetItemType.Flour)
			{
				((AnimatedDisplayObject) wetItem.ItemClip).GotoAndPlay("flourHold");
			}
			else if(wetItem.Type == WetItem.WetItemType.Milk)
			{
				((AnimatedDisplayObject) wetItem.ItemClip).GotoAndPlay("milkHoldLoop");
			}
			else if(wetItem.Type == WetItem.WetItemType.Water)
			{
				((AnimatedDisplayObject) wetItem.ItemClip).GotoAndPlay("waterHoldLoop");
			}
			else if(wetItem.Type == WetItem.WetItemType.Egg)
			{
				((AnimatedDisplayObject) wetItem.ItemClip).GotoAndPlay("eggHoldLoop");
			}
		}

		private void itemDragMoved (TrayItem i)
		{
			WetItem wetItem = i as WetItem;
			// A smaller Y means the item is higher than the bench line. There Boffo is told to
			// watch it; lower down he stops.
			if(wetItem.ItemClip.Y < WorkSpace.BenchStartsAtY)
			{
				gameScene.Boffo.AddItemOfInterest(wetItem.View);
			}
			else
			{
				gameScene.Boffo.RemoveItemOfInterest(wetItem.View);
			}
		}

		/// <summary>
		/// First resets the icon frame, then takes the first matching case in order: disabled,
		/// dropped below the tray's top, hit the mixing bowl, hit Boffo with his mouth open, hit
		/// him with it closed, or nowhere. Every case except the bowl and the open mouth sends the
		/// item back to the tray.
		/// </summary>
		private void itemDragEnded (TrayItem i, bool itemEnabled)
		{
			// Starts true so every path ends by removing Boffo's interest in the item. The four
			// pour-into-mouth cases clear it and remove the interest in their finish callback, so
			// Boffo keeps watching during the pour.
			bool wasItemOfInterest = true;
			WetItem item = i as WetItem;

			if(item.Type == WetItem.WetItemType.Flour)
			{
				((AnimatedDisplayObject) item.ItemClip).GotoAndStop("flourIcon");
			}
			else if(item.Type == WetItem.WetItemType.Milk)
			{
				((AnimatedDisplayObject) item.ItemClip).GotoAndStop("milkIcon");
			}
			else if(item.Type == WetItem.WetItemType.Water)
			{
				((AnimatedDisplayObject) item.ItemClip).GotoAndStop("waterIcon");
			}
			else if(item.Type == WetItem.WetItemType.Egg)
			{
				((AnimatedDisplayObject) item.ItemClip).GotoAndStop("eggIcon");
			}

			if(itemEnabled == false)
			{
				Console.WriteLine("Item is disabled, return to tray");
				item.ChangeState(TrayItem.TrayItemState.TweenToTray);
			}
			else if(item.ItemClip.Y > View.Position.Y)
			{
				item.ChangeState(TrayItem.TrayItemState.TweenToTray);
			}
			else if(gameScene.WorkSpace.WetStation.HitTestWetStation(item) == WetStation.WetStationHitResult.HitMixingBowl)
			{
				// Hit the mixing bowl
				if(item.Type == WetItem.WetItemType.Flour)
				{
					// The food gets the item partway through the pour, through the delayed
					// first-added callback. No finish callback is needed.
					dispenseLiquidItem(DispenseTarget.MixingBowl, item, "flourPour", "flourIcon", () => {
						// Add food item when the liquid is first dispensed
						gameScene.WorkSpace.Food.AddWetItem(item);
					}, null);
				}
				else if(item.Type == WetItem.WetItemType.Milk)
				{
					dispenseLiquidItem(DispenseTarget.MixingBowl, item, "milkPour", "milkIcon", () => {
						gameScene.WorkSpace.Food.AddWetItem(item);
					}, null);
				}
				else if(item.Type == WetItem.WetItemType.Water)
				{
					dispenseLiquidItem(DispenseTarget.MixingBowl, item, "waterPour", "waterIcon", () => {
						gameScene.WorkSpace.Food.AddWetItem(item);
					}, null);
				}
				else if(item.Type == WetItem.WetItemType.Egg)
				{
					dispenseLiquidItem(DispenseTarget.MixingBowl, item, "eggCrackOpen", "eggIcon", () => {
						gameScene.WorkSpace.Food.AddWetItem(item);
					}, null);
				}
				else
				{
					// Non-pourable types, such as butter, are added at once with no pour
					// animation. Only butter plays a sound.
					gameScene.WorkSpace.Food.AddWetItem(item);

					if(item.Type == WetItem.WetItemType.Butter)
					{
						gameScene.PlaySFX("sfx.mixing.butter", 1f, 0);
					}

					item.ChangeState(TrayItem.TrayItemState.InWorkSpace);
				}
			}
			else if(item.ItemClip.Y < View.Position.Y && gameScene.Boffo.HitTestBoffo(item.ItemClip.LocalToGlobal(item.ItemClip.GetBounds(null).Center())) == Boffo.BoffoHitResult.HitWithMouthOpen)
			{
				// Hit boffo with his mouth open
				if(item.Type == WetItem.WetItemType.Flour)
				{
					wasItemOfInterest = false;
					// Boffo's state is reset before the pour. Eat runs only after the pour
					// animation and its one-frame delay finish.
					gameScene.Boffo.ChangeState(Boffo.BoffoState.None);
					dispenseLiquidItem(DispenseTarget.BoffosMouth, item, "flourPour", "flourIcon", null, () => {
						gameScene.Boffo.RemoveItemOfInterest(item.View);
						gameScene.Boffo.Eat(WetItem.BoffoEatingAction(item.Type), WetItem.BoffoEatingReaction(item.Type));
					});
				}
				else if(item.Type == WetItem.WetItemType.Milk)
				{
					wasItemOfInterest = false;
					gameScene.Boffo.ChangeState(Boffo.BoffoState.None);
					dispenseLiquidItem(DispenseTarget.BoffosMouth, item, "milkPour", "milkIcon", null, () => {
						gameScene.Boffo.RemoveItemOfInterest(item.View);
						gameScene.Boffo.Eat(WetItem.BoffoEatingAction(item.Type), WetItem.BoffoEatingReaction(item.Type));
					});
				}
				else if(item.Type == WetItem.WetItemType.Water)
				{
					wasItemOfInterest = false;
					gameScene.Boffo.ChangeState(Boffo.BoffoState.None);
					dispenseLiquidItem(DispenseTarget.BoffosMouth, item, "waterPour", "waterIcon", null, () => {
						gameScene.Boffo.RemoveItemOfInterest(item.View);
						gameScene.Boffo.Eat(WetItem.BoffoEatingAction(item.Type), WetItem.BoffoEatingReaction(item.Type));
					});
				}
				else if(item.Type == WetItem.WetItemType.Egg)
				{
					wasItemOfInterest = false;
					gameScene.Boffo.ChangeState(Boffo.BoffoState.None);
					dispenseLiquidItem(DispenseTarget.BoffosMouth, item, "eggCrackOpen", "eggIcon", null, () => {
						gameScene.Boffo.RemoveItemOfInterest(item.View);
						gameScene.Boffo.Eat(WetItem.BoffoEatingAction(item.Type), WetItem.BoffoEatingReaction(item.Type));
					});
				}
				else
				{
					// Shrinks the item to 80% of its scale, then restores the saved scale (1 → 0.8
					// → 1) and marks it InWorkSpace. Eat is called at once, without waiting for
					// the tween.
					float prevScale = item.ItemClip.Scale;
					Tween(item.ItemClip, new { ScaleX = item.ItemClip.ScaleX * 0.8f, ScaleY = item.ItemClip.ScaleY * 0.8f }, EasingFuncs.Linear(8), RepeatMode.NoRepeat, 4, null, null, () => {
						item.ItemClip.Scale = prevScale;
						item.ChangeState(TrayItem.TrayItemState.InWorkSpace);
					});

					gameScene.Boffo.Eat(WetItem.BoffoEatingAction(item.Type), WetItem.BoffoEatingReaction(item.Type));
				}
			}
			else if(item.ItemClip.Y < View.Position.Y && gameScene.Boffo.HitTestBoffo(item.ItemClip.LocalToGlobal(item.ItemClip.GetBounds(null).Center())) == Boffo.BoffoHitResult.HitWithMouthClosed)
			{
				item.ChangeState(TrayItem.TrayItemState.TweenToTray);
			}
			else
			{
				// Nowhere to feed it, return it to the tray
				item.ChangeState(TrayItem.TrayItemState.TweenToTray);
			}

			if(wasItemOfInterest)
			{
				wasItemOfInterest = false;
				gameScene.Boffo.RemoveItemOfInterest(item.View);
			}
		}

		/// <summary>
		/// Moves the item to the target, then plays a sound. It schedules foodFirstAdded after 14
		/// frames (48 for an egg, counted from the end of the move). It plays the pour animation,
		/// and one frame after it ends it restores the icon, marks the item InWorkSpace and calls
		/// foodFinishedAdding.
		/// </summary>
		private void dispenseLiquidItem (DispenseTarget dispenseTarget, WetItem item, string pourId, string iconId, Action foodFirstAdded = null, Action foodFinishedAdding = null)
		{
			PointF position = PointF.Empty;

			if(dispenseTarget == DispenseTarget.MixingBowl)
			{
				position = gameScene.WorkSpace.WetStation.MixingBowl.LocalToGlobal(0, 0);
				// The tween sets X and Y in the parent's space, so the global point is converted
				// into the item's parent coordinates.
				position = item.ItemClip.Parent.GlobalToLocal(position);
			}
			else if(dispenseTarget == DispenseTarget.BoffosMouth)
			{
				PointF offset = gameScene.Boffo.GetMouthOffset();
				position = gameScene.Boffo.AnimationsClip.LocalToGlobal(offset.X, offset.Y);
				position = item.ItemClip.Parent.GlobalToLocal(position);
			}

			// Offsets are added to the target point: egg (0,-74), water and milk (25,-50), others
			// (25,-40). A bowl at local (100,200) gives water a target of (125,150).
			if(item.Type == WetItem.WetItemType.Egg)
			{
				position = MilliMath.Add(position, new PointF(0, -74));
			}
			else if(item.Type == WetItem.WetItemType.Water || item.Type == WetItem.WetItemType.Milk)
			{
				position = MilliMath.Add(position, new PointF(25, -50));
			}
			else
			{
				position = MilliMath.Add(position, new PointF(25, -40));
			}

			Tween(item.ItemClip, new { X = position.X, Y = position.Y }, EasingFuncs.BackEaseOut(17), RepeatMode.NoRepeat, 0, null, null, () => {
				int dispenseDelayFrames = 14;
				// Play a sound according to the type we are dispensing
				if(item.Type == WetItem.WetItemType.Egg)
				{
					gameScene.PlaySFX("sfx.mixing.eggcrack", 1f, 0);
					dispenseDelayFrames = 48;
				}
				else if(item.Type == WetItem.WetItemType.Water || item.Type == WetItem.WetItemType.Milk)
				{
					gameScene.PlaySFX("sfx.mixing.liquidpour", 1f, 0);
				}
				else if(item.Type == WetItem.WetItemType.Flour)
				{
					gameScene.PlaySFX("sfx.mixing.flourpour", 1f, 0);
				}

				Dispatch.InFrames(dispenseDelayFrames, () => {
					if(foodFirstAdded != null)
					{
						foodFirstAdded();
					}
				});
				((AnimatedDisplayObject) item.ItemClip).GotoAndPlay(pourId, 0, (c) => {
					// The switch to the icon frame and the state change happen on the next frame,
					// not inside the animation's completion callback.
					Dispatch.InFrames(1, () => {
						((AnimatedDisplayObject) item.ItemClip).GotoAndStop(iconId);
						item.ChangeState(TrayItem.TrayItemState.InWorkSpace);
						if(foodFinishedAdding != null)
						{
							foodFinishedAdding();
						}
					});
				});
			});
		}

		/// <summary>
		/// Only passes the scroll on to the base class.
		/// </summary>
		protected override void onScroll (ScrollBehaviour behaviour)
		{
			base.onScroll (behaviour);
		}

		public override void Update ()
		{
			base.Update ();

			foreach(WetItem itemChecking in shadows.Keys)
			{
				DisplayObject shadow = shadows[itemChecking];
				// While the clip sits in its view, its distance is the length of its position from
				// the view's origin.
				float distance = MilliMath.Length(itemChecking.ItemClip.Position);
				if(itemChecking.ItemClip.Parent != itemChecking.View)
				{
					// Once dragged under another parent, the distance is measured from
					// ItemStartPosition instead.
					distance = MilliMath.Length(MilliMath.Subtract(itemChecking.ItemClip.Position, itemChecking.ItemStartPosition));
				}

				// Opacity falls linearly over about 12 units: distance 0 clamps to alpha 1, 6.1
				// gives 0.5, and 12.1 or more gives 0.
				float alpha = 1f - MilliMath.Clamp(((distance - 0.1f) / 12), 0f, 1f);
				shadow.Alpha = alpha;
				// Shadow scale runs from 100% of the item's scale when opaque down to 90% when
				// gone. Alpha 0.5 with item scale 1 gives 0.95.
				shadow.Scale = (0.9f + (0.1f * alpha)) * itemChecking.ItemClip.Scale;
			}
		}

		/// <summary>
		/// Butter's shadow sits at (3,3) from its item; every other type uses (4,2).
		/// </summary>
		private PointF getShadowOffset(WetItem.WetItemType type)
		{
			if(type == WetItem.WetItemType.Butter)
			{
				return new PointF(3, 3);
			}

			return new PointF(4, 2);
		}
	}
}
