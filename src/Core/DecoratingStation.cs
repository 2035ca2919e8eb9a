/*
 * Gives a decorating station two buttons for choosing sauce or shaker decorations, plus a plate
 * button that also opens the sauce tool. The constructor places the item icons on those buttons.
 * Update switches the buttons on only while the station is active and no tool is open. Choosing a
 * tool opens its tray. Closing a tool bakes anything drawn on the decoration layer into a sticky,
 * sliceable loose item on the food, then gives the workspace a fresh layer. HitTestPlate checks
 * whether a dragged tray item is over the plate, using a test shaped like an ellipse.
 */
using System;
using System.Drawing;
using Millipede.Core;
using OpenTK;
using TK421;
using Color = Android.Graphics.Color;

namespace App1.Core
{
  public class DecoratingStation:Station
  {

    public enum PlateHitResult
    {
      None,
      HitPlate
    }

    public bool ShownSaucesGesture;
    public bool ShownShakersGesture;

    private bool didSomethingInteresting;
    private Button plateButton;
    private Button saucesButton;
    private Button shakersButton;

    public DecoratingStation(DisplayObject clip, GameScene gameScene)
      : base(StationType.Decorating, clip, gameScene)
    {
      StationAdjustmentY = -50f;

      // Each icon takes the parent and position of its marker clip. Then the marker is removed and
      // the icon is drawn at twice its template scale. The position must be copied before
      // RemoveFromParent runs.
      var tomatoSauce = graphicsEngine.LibraryManager.LoadFromTemplate("ItemTomatoSauce");
      var toothpaste = graphicsEngine.LibraryManager.LoadFromTemplate("ItemToothpaste");
      var mustard = graphicsEngine.LibraryManager.LoadFromTemplate("ItemMustard");
      var bbq = graphicsEngine.LibraryManager.LoadFromTemplate("ItemBBQSauce");
      var salt = graphicsEngine.LibraryManager.LoadFromTemplate("ItemSalt");
      var sprinkles = graphicsEngine.LibraryManager.LoadFromTemplate("ItemSprinkles");
      var pepper = graphicsEngine.LibraryManager.LoadFromTemplate("ItemPepper");

      var markerTomato = clip["saucesButton"]["markerTomato"];
      var markerToothpaste = clip["saucesButton"]["markerToothpaste"];
      var markerMustard = clip["saucesButton"]["markerMustard"];
      var markerBBQ = clip["saucesButton"]["markerBBQ"];
      var markerSalt = clip["shakersButton"]["markerSalt"];
      var markerSprinkles = clip["shakersButton"]["markerSprinkles"];
      var markerPepper = clip["shakersButton"]["markerPepper"];

      markerTomato.Parent.AddChild(tomatoSauce);
      markerToothpaste.Parent.AddChild(toothpaste);
      markerMustard.Parent.AddChild(mustard);
      markerBBQ.Parent.AddChild(bbq);
      markerSalt.Parent.AddChild(salt);
      markerSprinkles.Parent.AddChild(sprinkles);
      markerPepper.Parent.AddChild(pepper);

      tomatoSauce.Position = markerTomato.Position;
      toothpaste.Position = markerToothpaste.Position;
      mustard.Position = markerMustard.Position;
      bbq.Position = markerBBQ.Position;
      salt.Position = markerSalt.Position;
      sprinkles.Position = markerSprinkles.Position;
      pepper.Position = markerPepper.Position;

      markerTomato.RemoveFromParent();
      markerToothpaste.RemoveFromParent();
      markerMustard.RemoveFromParent();
      markerBBQ.RemoveFromParent();
      markerSalt.RemoveFromParent();
      markerSprinkles.RemoveFromParent();
      markerPepper.RemoveFromParent();

      tomatoSauce.Scale *= 2;
      toothpaste.Scale *= 2;
      mustard.Scale *= 2;
      bbq.Scale *= 2;
      salt.Scale *= 2;
      sprinkles.Scale *= 2;
      pepper.Scale *= 2;

      // Each hit area is the clip's bounds grown by ExpandFromCenter(10). Tapping the plate opens
      // the same sauce tool as the sauces button.
      plateButton = AddButton(clip["decorationPlate"], clip["decorationPlate"].GetBounds(null).ExpandFromCenter(10), delegate(Button b)
      {
        ActivateToolMode(ToolMode.Sauces);
      });

      saucesButton = AddButton(clip["saucesButton"], clip["saucesButton"].GetBounds(null).ExpandFromCenter(10), delegate(Button b)
      {
        ActivateToolMode(ToolMode.Sauces);
      });

      shakersButton = AddButton(clip["shakersButton"], clip["shakersButton"].GetBounds(null).ExpandFromCenter(10), delegate(Button b)
      {
        ActivateToolMode(ToolMode.Shakers);
      });

      Zoom = 0f;
      // mainViewEnabled is still false here, so all three buttons start disabled until Update sees
      // that the station is active with no tool open.
      refreshButtons();
    }

    public override bool DidSomethingInteresting()
    {
      return didSomethingInteresting;
    }

    private int pepperRelevance;
    public bool AddedPepperRecently { get { return pepperRelevance > 0; } }

    public override void ActivateStation()
    {
      base.ActivateStation();
    }

    public override void DeactivateStation()
    {
      base.DeactivateStation();
    }

    private void refreshButtons()
    {
      // Every button is enabled or disabled according to mainViewEnabled alone. Update calls this
      // only when that flag changes.
      if(mainViewEnabled)
      {
        plateButton.Enabled = true;
        saucesButton.Enabled = true;
        shakersButton.Enabled = true;
      }
      else
      {
        plateButton.Enabled = false;
        saucesButton.Enabled = false;
        shakersButton.Enabled = false;
      }
    }

    public override void ActivateToolMode(ToolMode mode)
    {
      // Choosing the mode that is already open does nothing. Otherwise the interest flag and the
      // gesture-shown flag for the new mode are cleared before the matching tray is shown.
      if(Mode != mode)
      {
        didSomethingInteresting = false;
        if(mode == ToolMode.Sauces)
        {
          ShownSaucesGesture = false;
          gameScene.ShowTray(GameScene.TrayType.Sauces);
        }
        else if(mode == ToolMode.Shakers)
        {
          ShownShakersGesture = false;
          gameScene.ShowTray(GameScene.TrayType.Shakers);
        }

        base.ActivateToolMode(mode);
        gameScene.refreshScrollEnabled();
      }
    }

    public override void ExitToolMode()
    {
      if(Mode != ToolMode.None)
      {
        if(Mode == ToolMode.Sauces)
        {
          gameScene.HideTray(GameScene.TrayType.Sauces);
        }
        else if(Mode == ToolMode.Shakers)
        {
          gameScene.HideTray(GameScene.TrayType.Shakers);
        }

        // Bakes the drawing. The layer's origin is converted into LayerLooseItems space, and the
        // image is placed at that point times View.Scale. The SliceableMulti is then scaled by
        // 1/View.Scale, so the two scales cancel out on screen.
        if(gameScene.WorkSpace.DecorationLayerMutated)
        {
          OpenTK.Vector2 size = new OpenTK.Vector2(gameScene.WorkSpace.DecorationRect.Width, gameScene.WorkSpace.DecorationRect.Height);

          PointF global = gameScene.WorkSpace.DecorationLayer.LocalToGlobal(new PointF(0, 0));
          PointF local = gameScene.WorkSpace.Food.LayerLooseItems.GlobalToLocal(global);

          ImageDisplayObject decImage = new ImageDisplayObject(gameScene.WorkSpace.DecorationLayer.CloneTexture(), new Vector2(local.X * View.Scale, local.Y * View.Scale), size);

          SliceableMulti decSlicable = new SliceableMulti(decImage.Texture, decImage, null);
          decSlicable.Name = "Decoration";
          gameScene.WorkSpace.Food.LayerLooseItems.AddChild(decSlicable);
          decSlicable.Scale = 1 / View.Scale;

          LooseItem sliceableItem = new LooseItem(gameScene, LooseItem.FoodState.UncookedLarge, decSlicable, null);
          gameScene.WorkSpace.Food.AddLooseItem(sliceableItem);
          // The baked decoration is added with scaling turned off, a zero sliceable position and
          // Sticky set.
          sliceableItem.SupportsScaling = false;
          sliceableItem.SliceablePosition = PointF.Empty;
          sliceableItem.Sticky = true;

          // The mutated layer is swapped for a new one, and the flag is cleared, so the next exit
          // bakes only new drawing.
          gameScene.WorkSpace.DecorationLayer.RemoveFromParent();
          gameScene.WorkSpace.SpawnNewDecorationLayer();
          gameScene.WorkSpace.DecorationLayerMutated = false;
        }

        base.ExitToolMode();
      }
    }

    public void AddedDecorationType(DecorationItem.DecorationItemType type)
    {
      didSomethingInteresting = true;

      // Adding pepper sets the counter to 50, and each other decoration lowers it by one, stopping
      // at zero. So AddedPepperRecently stays true until 50 non-pepper decorations have been added
      // since the last pepper.
      if(type == DecorationItem.DecorationItemType.Pepper)
        pepperRelevance = 50;
      else
      {
        pepperRelevance--;
        pepperRelevance = Math.Max(pepperRelevance, 0);
      }
    }

    private bool isMainViewEnabled()
    {
      return Activated && Mode == ToolMode.None;
    }

    private bool mainViewEnabled;
    /// <summary>
    /// The main-view state is cached so that refreshButtons runs only when it changes, not every
    /// frame.
    /// </summary>
    public override void Update()
    {
      base.Update();
      var mainViewCheck = isMainViewEnabled();
      if(mainViewEnabled != mainViewCheck)
      {
        mainViewEnabled = mainViewCheck;
        refreshButtons();
      }
    }

    public PlateHitResult HitTestPlate(TrayItem item)
    {
      
      // The drag point is moved into View space and doubled before it is compared with the plate
      // bounds. Those bounds are shrunk with ExpandFromCenter(-12).
      var dragPos = item.ItemClip.LocalToGlobal(item.DragOffset);
      dragPos = View.GlobalToLocal(dragPos);
      dragPos = dragPos.Multiply(2);
      var plate = plateButton.DisplayObject.GetBounds(View).ExpandFromCenter(-12f);
      // The offset is taken from the plate centre moved 5 units left. perc is the absolute cosine
      // between the offset and the x axis.
      var pos = new PointF(dragPos.X - (plate.Center().X - 5), dragPos.Y - plate.Center().Y);
      float perc = Math.Abs(MilliMath.Dot(new PointF(1, 0), pos.Normalised()));
      float ratio = plate.Width / plate.Height;
      // The hit radius grows from the plate height when moving straight up or down toward a larger
      // value when moving sideways. For example, with width 200 and height 100 the ratio is 2.
      // Straight up, the radius is 100. Straight sideways, it is 100 + 100·2·1·0.5 = 200.
      if(pos.Length() < plate.Height + (plate.Width - plate.Height) * ratio * perc*.5f)
      {
        return PlateHitResult.HitPlate;
      }
      return PlateHitResult.None;
    }
  }
}
