/*
 * Runs the cutting and grating station for the workspace food's loose items. The knife, grater and
 * chopping-board buttons open a tool mode. A touch area covering the whole screen is listened to
 * only while the main view is off, and it turns swipes into knife cuts or grating. FoodLanded and
 * addedLooseItem keep a home position for each loose item, and items that are not split are
 * jittered around it. Each tool mode also runs a hint coroutine that repeats every ten seconds
 * until a swipe or cut stops it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Millipede.Core;
using OpenTK;
using TK421;
using Color = Android.Graphics.Color;

namespace App1.Core
{
  public class DryStation:Station
  {
    public enum DryStationHitResult
    {
      None,
      HitChoppingBoard
    }

    private bool didSomethingInteresting;
    /// <summary>
    /// Snapshot of the loose-item count taken when a tool mode opens. DidSomethingInteresting
    /// compares against it.
    /// </summary>
    private int looseItemCount = 0;
    private Button knifeButton;
    private Button graterButton;
    private Button choppingBoardButton;
    private TouchArea stationTouchArea;
    private DisplayObject choppingBoard;
    private bool fingerDown;
    private PointF currentTouch;
    private PointF currentDirection;
    private PointF previousTouch;
    private PointF startPos;
    private PointF endPos;
    /// <summary>
    /// Home positions for loose items, keyed by item. Grating and cutting move items back near
    /// these points.
    /// </summary>
    private Dictionary<LooseItem, PointF> itemPositions;
    /// <summary>
    /// Items whose global slicable bounds have an area at or below this value are jittered instead
    /// of split.
    /// </summary>
    private readonly double MinAreaToSlice = 450;

    public DryStation(DisplayObject clip, GameScene gameScene)
      : base(StationType.Dry, clip, gameScene)
    {
      StationAdjustmentY = -50f;

      itemPositions = new Dictionary<LooseItem, PointF>();

      var knife = clip["knife"];
      // A tap on the tool that is already active re-shows its gesture hint and restarts any
      // running hint timer.
      knifeButton = AddButton(knife, 20, () => {
        if(Mode!=ToolMode.Cutting)
          ActivateToolMode(ToolMode.Cutting);
        else
        {
          gameScene.ShowGestureHint(ToolMode.Cutting, false);
          if(RecurringGesturePrompt != null)
            ResetRecurringToolPrompt();
        }
      });
      // Initial knife and grater transforms. setZoom adds its offsets to these values.
      initPosKnife = knifeButton.DisplayObject.Position;
      initRotKnife = knifeButton.DisplayObject.Rotation;

      var grater = clip["grater"];
      graterButton = AddButton(grater, 20, () => {
        if(Mode != ToolMode.Grating)
          ActivateToolMode(ToolMode.Grating);
        else
        {
          gameScene.ShowGestureHint(ToolMode.Grating, false);
          if(RecurringGesturePrompt != null)
            ResetRecurringToolPrompt();
        }
      });
      initPosGrater = graterButton.DisplayObject.Position;

      // Covers the whole screen on LayerTop. The touch handlers are attached and detached by
      // refreshButtons.
      stationTouchArea = AddTouchArea(gameScene.LayerTop, new RectangleF(0, 0, graphicsEngine.Screen.Width, graphicsEngine.Screen.Height));
      choppingBoard = clip["choppingBoard"];
      choppingBoardButton = AddButton(choppingBoard, choppingBoard.GetBounds(null).ExpandFromCenter(5), delegate(Button b)
      {
        ActivateToolMode(ToolMode.Cutting);
      });

      Zoom = 0;
      refreshButtons();
    }

    public override bool DidSomethingInteresting()
    {
      // True after a grate or cut touched an item, or whenever the loose-item count differs from
      // the one taken when the tool mode opened.
      return didSomethingInteresting || gameScene.WorkSpace.Food.LooseItems.Count != looseItemCount;
    }

    public override void ActivateStation()
    {
      base.ActivateStation();
      gameScene.ShowTray(GameScene.TrayType.Dry);

      // The home-position listener is attached only while the station is active. DeactivateStation
      // and Dispose remove it.
      gameScene.WorkSpace.Food.AddedLooseItemDelegate += addedLooseItem;
    }

    public override void DeactivateStation()
    {
      base.DeactivateStation();
      gameScene.HideTray(GameScene.TrayType.Dry);

      gameScene.WorkSpace.Food.AddedLooseItemDelegate -= addedLooseItem;
    }

    public override void FoodLanded()
    {
      base.FoodLanded();

      // Rebuilds the home-position table from each item's current SliceablePosition and refreshes
      // its slicable bounds.
      itemPositions = new Dictionary<LooseItem, PointF>();
      foreach(var item in gameScene.WorkSpace.Food.LooseItems)
      {
        if(!itemPositions.ContainsKey(item))
          itemPositions.Add(item, item.SliceablePosition);

        item.SetSlicableBounds();
      }
    }

    private void addedLooseItem(LooseItem looseItem)
    {
      if(!itemPositions.ContainsKey(looseItem))
        itemPositions.Add(looseItem, looseItem.SliceablePosition);
    }

    private void refreshButtons()
    {
      // The knife and grater follow Activated, but the board and touch area follow
      // mainViewEnabled. Swipes are heard only when the main view is off, that is, while inactive
      // or with a tool open.
      knifeButton.Enabled = Activated;
      graterButton.Enabled = Activated;
      if(mainViewEnabled)
      {
        choppingBoardButton.Enabled = true;
        // Handlers are added or removed only when the state changes, through the constructor and
        // Update. This keeps each handler attached at most once.
        stationTouchArea.OnTouchDown -= onStationTouchDown;
        stationTouchArea.OnTouchMove -= onStationTouchMove;
        stationTouchArea.OnTouchUp -= onStationTouchUp;
        stationTouchArea.OnTouchCancel -= onStationTouchCancel;
      }
      else
      {
        choppingBoardButton.Enabled = false;
        stationTouchArea.OnTouchDown += onStationTouchDown;
        stationTouchArea.OnTouchMove += onStationTouchMove;
        stationTouchArea.OnTouchUp += onStationTouchUp;
        stationTouchArea.OnTouchCancel += onStationTouchCancel;
      }
    }

    public override void ActivateToolMode(ToolMode mode)
    {
      if(Mode != mode)
      {
        if(mode == ToolMode.Cutting)
        {
          gameScene.PlaySFX("sfx.chopping.knife", 1, 0);
        }
        else if(mode == ToolMode.Grating)
        {
          gameScene.PlaySFX("sfx.chopping.grater", 1, 0);
        }
        didSomethingInteresting = false;
        // Clears the interest flag and snapshots the item count before the base call switches
        // Mode. The hint timer starts only if a mode actually became active.
        looseItemCount = gameScene.WorkSpace.Food.LooseItems.Count;
        gameScene.HideTray(GameScene.TrayType.Dry);
        base.ActivateToolMode(mode);
        if(Mode!=ToolMode.None)
          ResetRecurringToolPrompt();
        gameScene.refreshScrollEnabled();
      }
    }

    public override void ExitToolMode()
    {
      if(Mode != ToolMode.None)
      {
        // Stops item movement tweens and the hint timer, brings the tray back, and clears the
        // finger state.
        RemoveAllMovementTweens();
        gameScene.ShowTray(GameScene.TrayType.Dry);
        base.ExitToolMode();
        fingerDown = false;

        RemoveRecurringToolPrompt();        
      }
    }

    private float initRotKnife;
    private PointF initPosKnife;
    private PointF initPosGrater;
    private ToolMode zoomMode;
    protected override void setZoom(float percent)
    {
      base.setZoom(percent);
      // zoomMode remembers the last mode that was not None. This lets zooming back out after
      // leaving a tool still move that tool. At percent 0.5 the knife shifts +43 in X and −3 in Y
      // and turns +0.08. At percent 0 it is back at its initial transform.
      if(Mode != ToolMode.None)
        zoomMode = Mode;
      if(zoomMode == ToolMode.Cutting)
      {
        knifeButton.DisplayObject.X = initPosKnife.X + 86*percent;
        knifeButton.DisplayObject.Y = initPosKnife.Y + -6*percent;
        knifeButton.DisplayObject.Rotation = initRotKnife + 0.16f*percent;
      }
      else if(zoomMode == ToolMode.Grating)
      {
        graterButton.DisplayObject.X = initPosGrater.X + -114*percent;
        graterButton.DisplayObject.Y = initPosGrater.Y + -10*percent;
      }
    }

    private bool mainViewEnabled;

    bool isMainViewEnabled()
    {
      return Activated && Mode == ToolMode.None;
    }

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

    private void onStationTouchDown(TouchArea touchArea)
    {
      if(!touchArea.TouchPosition.HasValue) return;
      if(Mode == ToolMode.Cutting)
      {
        fingerDown = true;
        currentTouch = previousTouch = touchArea.TouchPosition.Value;
        // The cut start is stored in global coordinates, to match endPos in onStationTouchUp.
        startPos = gameScene.LayerTop.LocalToGlobal(currentTouch);
      }      
    }

    private void onStationTouchMove(TouchArea touchArea)
    {
      if(!touchArea.TouchPosition.HasValue) return;
      if(!gameScene.WorkSpace.DryStation.ToolModeActive) return;
      currentTouch = touchArea.TouchPosition.Value;
      if(Mode == ToolMode.Cutting)
      {
        RemoveRecurringToolPrompt();
        // Each move spawns one particle. It travels opposite to the finger's movement since the
        // last move, trailing behind the swipe.
        currentDirection = MilliMath.Subtract(currentTouch, previousTouch);
        spawnParticle(currentTouch, currentDirection);
        previousTouch = currentTouch;
      }
      else if(Mode == ToolMode.Grating)
      {
        RemoveRecurringToolPrompt();
        this.playGraterSound();
        // Loops over a snapshot array because AddLooseItem changes the live collection during the
        // loop.
        var smallList = gameScene.WorkSpace.Food.LooseItems.ToArray();
        foreach(var item in smallList)
        {
          // Items are hit when the touch is inside their slicable bounds, computed with arguments
          // 240 and 160 and grown by 8.
          var rect = item.GetSlicableBoundsGlobal(240, 160).ExpandFromCenter(8);
          if(rect.Contains(currentTouch))
          {
            didSomethingInteresting = true;
            // When PromoteSibling returns true, six copies of the item are spawned. Each shares
            // its images, scale, cooked state and flags, and is pushed to a random point within
            // ±15 of the original's home position. This needs the item to have an entry in
            // itemPositions.
            if(item.PromoteSibling())
            {
              for(int i = 0; i<6; i++)
              {
                SliceableMulti sliceable = new SliceableMulti(item.Sliceable.SourceImage1.Texture, item.Sliceable.SourceImage1, item.Sliceable.SourceImage2);
                sliceable.Scale = item.Sliceable.Scale;
                item.Sliceable.Parent.AddChild(sliceable);

                LooseItem item2 = new LooseItem(gameScene, item.State, sliceable, null);
                PointF pos = itemPositions[item];
                item2.SliceablePosition = pos;
                item2.MoveLooseItem(pos.Add(MilliMath.RandomFloat(-15f, 15f), MilliMath.RandomFloat(-15f, 15f)), 8, false);
                item2.SetCookedPercent(item.CookedPercent);
                item2.SupportsScaling = item.SupportsScaling;
                item2.Sticky = item.Sticky;

                gameScene.WorkSpace.Food.AddLooseItem(item2);
              }
            }
            else
            {
              // When BreakDown returns false and the item has a home position, it is jittered
              // within ±15 of that position instead.
              bool didBreak = item.BreakDown();
              if(!didBreak && itemPositions.ContainsKey(item))
              {
                PointF pos = itemPositions[item];
                item.MoveLooseItem(pos.Add(new PointF(MilliMath.RandomFloat(-15f, 15f), MilliMath.RandomFloat(-15f, 15f))), 8, false);
              }
            }
          }
        }
        LimitNumberOfLooseItems();
      }
    }

    private void onStationTouchUp(TouchArea touchArea)
    {
      fingerDown = false;

      // endPos is the last touch seen, from either the down or a move event. A cut happens only in
      // Cutting mode and only while the food is edible.
      endPos = gameScene.LayerTop.LocalToGlobal(currentTouch);
      if(Mode == ToolMode.Cutting)

      {
        if(gameScene.WorkSpace.Food.IsEdible)
          CutFoodItems(startPos, endPos);
      }
    }

    private void onStationTouchCancel(TouchArea touchArea)
    {
      // A cancelled touch completes the swipe exactly as a lift would.
      onStationTouchUp(touchArea);
    }
      
    private bool graterSoundPlaying;
    private void playGraterSound()
    {
      // The flag stops sounds from overlapping. It stays set until the clip length plus 0.4
      // seconds has passed, or is cleared at once if the food isn't edible.
      if(!graterSoundPlaying)
      {
        AddCoroutine(graterSoundRoutine());
      }
    }
    private IEnumerator<IYield> graterSoundRoutine()
    {
      if(gameScene.WorkSpace.Food.IsEdible)
      {
        graterSoundPlaying = true;
        var length = gameScene.PlaySFX("sfx.chopping.grater", 1, 0);
        yield return Coroutine.YieldForSeconds(length + 0.4f);
      }
      graterSoundPlaying = false;
    }
      
    private void spawnParticle(PointF pos, PointF direction)
    {
      int count = 1;
      for(int i = 0; i < count; i++)
      {
        var particle = graphicsEngine.LibraryManager.LoadFromTemplate("ParticleSlicer");
        particle.Position = pos;
        gameScene.LayerTop.AddChild(particle);
        animateParticle(particle, direction);
      }
    }
    private void animateParticle(DisplayObject particle, PointF direction)
    {
      PointF endPos = particle.Position.Add(direction.Multiply(-1));
      // The particle tweens toward its position minus the swipe step, then removes itself when the
      // tween finishes.
      Tween(particle, new {X = 0f, Y = 0f, X2 = endPos.X, Y2 = endPos.Y}, EasingFuncs.SinEaseOut(6), onComplete: () =>
      {
        particle.RemoveFromParent();
        particle = null;
      });
    }

    private Coroutine RecurringGesturePrompt;
    public void RemoveRecurringToolPrompt()
    {
      if(RecurringGesturePrompt == null) return;
      coroutineManager.RemoveCoroutine(RecurringGesturePrompt, true);
      RecurringGesturePrompt = null;
    }

    public void ResetRecurringToolPrompt()
    {
      RemoveRecurringToolPrompt();
      // Any running prompt is stopped first so that only one timer chain exists at a time.
      RecurringGesturePrompt = AddCoroutine(RecurringToolGesturePromptCoroutine());
    }

    public IEnumerator<IYield> RecurringToolGesturePromptCoroutine()
    {
      yield return Coroutine.YieldForSeconds(10);
      gameScene.ShowGestureHint(this.Mode, true);

      // The coroutine schedules itself again after showing the hint. So a hint for the current
      // Mode appears every 10 seconds until RemoveRecurringToolPrompt clears the stored handle.
      RecurringGesturePrompt = AddCoroutine(RecurringToolGesturePromptCoroutine());
    }

    public DryStationHitResult HitTestDryStation(DryItem item)
    {
      // The item's bounds are measured in chopping-board space. The hit counts when their centre
      // lies inside the board's own bounds.
      var rect = item.ItemClip.GetBounds(choppingBoard);
      if(choppingBoard.GetBounds(choppingBoard).Contains(rect.Center()))
        return DryStationHitResult.HitChoppingBoard;
      return DryStationHitResult.None;
    }

    public bool DoesIntersect(RectangleF bounds, PointF start, PointF end)
    {
      // A box test: it returns false only when both endpoints lie beyond the same edge. For bounds
      // 0–100, a swipe from (−10,50) to (−5,60) returns false, but (−10,50) to (50,120) returns
      // true.
      if((start.X > bounds.Right) && (end.X > bounds.Right))
        return false;
      if((start.X < bounds.Left) && (end.X < bounds.Left))
        return false;
      if((start.Y < bounds.Top) && (end.Y < bounds.Top))
        return false;
      if((start.Y > bounds.Bottom) && (end.Y > bounds.Bottom))
        return false;
      return true;
    }

    public void CutFoodItems(PointF start, PointF end)
    {
      RemoveRecurringToolPrompt();

      var dir = MilliMath.Subtract(end, start);
      if(MilliMath.Length(dir) > 10)
        gameScene.PlaySFX("sfx.chopping.knife", 1, 0);

      // delta and delta2 are perpendicular to the swipe, on opposite sides, each 1% of its length.
      // For a swipe of (100,0) they are (0,−1) and (0,1).
      PointF delta = new PointF(dir.Y * 0.01f, -dir.X * 0.01f);
      PointF delta2 = new PointF(-dir.Y * 0.01f, dir.X * 0.01f);

      var list = gameScene.WorkSpace.Food.LooseItems.ToArray();
      foreach(var item in list)
      {
        SliceableMulti[] pieces = null;
        SliceableMulti[] splitPieces;
        // The swipe is converted into each item's local space, because Split works on local
        // coordinates. The intersection test uses global bounds.
        var localStart = item.Sliceable.GlobalToLocal(start);
        var localEnd = item.Sliceable.GlobalToLocal(end);
        var bounds = item.GetSlicableBoundsGlobal();
        if(DoesIntersect(bounds, start, end))
        {
          didSomethingInteresting = true;
          if(MilliMath.Area(bounds) > MinAreaToSlice)
          {
            // pieces is set only when Split returns more than one piece, so indexes 0 and 1 below
            // always exist.
            if((splitPieces = item.Sliceable.Split(localStart, localEnd)).Length > 1)
            {
              pieces = splitPieces;
            }
          }
          else if(itemPositions.ContainsKey(item))
          {
            PointF pos = itemPositions[item];
            item.MoveLooseItem(pos.Add(new PointF(MilliMath.RandomFloat(-dir.Y * 0.01f, dir.Y * 0.01f), MilliMath.RandomFloat(-dir.X * 0.01f, dir.X * 0.01f))), 12, true);
          }

        }
        if(pieces != null && pieces.Length > 0)
        {
          var sliceable = pieces[0];
          var sliceable2 = pieces[1];

          item.Sliceable.Parent.AddChild(sliceable);
          item.Sliceable.Parent.AddChild(sliceable2);

          SliceableMulti sliceable3 = null;
          SliceableMulti sliceable4 = null;
          if(item.SliceableSibling != null)
          {
            // When the item has a sibling, two hidden copies are made at the new pieces' scales
            // and passed to the new loose items.
            sliceable3 = new SliceableMulti(item.SliceableSibling.SourceImage1.Texture, item.SliceableSibling.SourceImage1, item.SliceableSibling.SourceImage2);
            sliceable4 = new SliceableMulti(item.SliceableSibling.SourceImage1.Texture, item.SliceableSibling.SourceImage1, item.SliceableSibling.SourceImage2);

            sliceable3.Scale = sliceable.Scale;
            sliceable4.Scale = sliceable2.Scale;

            sliceable3.Visible = false;
            sliceable4.Visible = false;

            item.Sliceable.Parent.AddChild(sliceable3);
            item.Sliceable.Parent.AddChild(sliceable4);
          }

          LooseItem looseItem = new LooseItem(gameScene, item.State, sliceable, sliceable3);
          LooseItem looseItem2 = new LooseItem(gameScene, item.State, sliceable2, sliceable4);
          looseItem.SliceablePosition = item.SliceablePosition;
          looseItem2.SliceablePosition = item.SliceablePosition;

          float oldArea = LooseItem.PolygonArea(item.Sliceable.Vertices);
          // Smaller items are pushed further apart. An area of 40 gives multiplier 1 and an area
          // of 3040 gives 0.5. Areas of 6040 or more give 0, which is raised to the 0.15 floor.
          float multiplier = 1-MilliMath.Clamp(((oldArea-40)/6000), 0, 1);
          multiplier = multiplier < .15f ? .15f:multiplier;
          PointF newPos = item.SliceablePosition.Add(delta.Multiply(multiplier));

          float oldArea2 = LooseItem.PolygonArea(item.Sliceable.Vertices);
          float multiplier2 = 1-MilliMath.Clamp(((oldArea2-40)/6000), 0, 1);
          multiplier2 = multiplier2 < .15f ? .15f:multiplier2;
          PointF newPos2 = item.SliceablePosition.Add(delta2.Multiply(multiplier2));

          looseItem.MoveLooseItem(newPos, 12, true);
          looseItem2.MoveLooseItem(newPos2, 12, true);

          looseItem.SetCookedPercent(item.CookedPercent);
          looseItem2.SetCookedPercent(item.CookedPercent);

          looseItem.SupportsScaling = item.SupportsScaling;
          looseItem2.SupportsScaling = item.SupportsScaling;
          looseItem.Sticky = item.Sticky;
          looseItem2.Sticky = item.Sticky;

          looseItem.HasBeenSliced = true;
          looseItem2.HasBeenSliced = true;

          gameScene.WorkSpace.Food.AddLooseItem(looseItem);
          gameScene.WorkSpace.Food.AddLooseItem(looseItem2);
          // The original's home entry is dropped before the item itself is removed from the food.
          itemPositions.Remove(item);

          gameScene.WorkSpace.Food.RemoveLooseItem(item);
        }
      }
      // The item limit is applied once, after every item has been handled.
      LimitNumberOfLooseItems();
    }

    private void RemoveAllMovementTweens()
    {
      foreach(var item in gameScene.WorkSpace.Food.LooseItems)
        item.RemoveMovementTween();
    }

    public override void Dispose()
    {
      RemoveAllMovementTweens();
      // Each object in the chain is null-checked before the listener is removed, so Dispose can
      // still run after the workspace or food has gone.
      if(gameScene.WorkSpace != null && gameScene.WorkSpace.Food != null && gameScene.WorkSpace.Food.AddedLooseItemDelegate != null)
        gameScene.WorkSpace.Food.AddedLooseItemDelegate -= addedLooseItem;
      base.Dispose();
    }
  }
}
