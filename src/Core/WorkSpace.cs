using System;
using System.Drawing;
using OpenTK.Graphics.ES20;
using OpenTK;
using Millipede.Core;
using TK421;
using Point = System.Drawing.Point;
using PointF = System.Drawing.PointF;
using App1.Core;

using Size = System.Drawing.Size;


namespace App1.Core
{
	/// <summary>
	/// Owns the five stations, the single Food and the decoration layer. At most one station is
	/// active at a time.
	/// </summary>
	public class WorkSpace : AppNode
	{
		/// <summary>
		/// WetTray uses this as the line above which a dragged item draws Boffo's attention.
		/// </summary>
		public const float BenchStartsAtY = 140;
		
		GameScene gameScene;

		public WorkSpace(GameScene gameScene, AnimatedDisplayObject workSpaceScene)
		{
			this.gameScene = gameScene;
			this.WorkSpaceScene = workSpaceScene;
			View.AddChild(workSpaceScene);

			this.WorkspaceScrollParent = workSpaceScene["workSpace"];

			// LayerMiddle is added after LayerLower, so the spill images draw above the station
			// views.
			this.LayerLower = new DisplayObject();
			this.LayerMiddle = new DisplayObject();
			this.WorkspaceScrollParent.AddChild(this.LayerLower);
			this.WorkspaceScrollParent.AddChild(this.LayerMiddle);
			this.LayerMiddle.AddChild(WorkspaceScrollParent["spill1"]);
			this.LayerMiddle.AddChild(WorkspaceScrollParent["spill2"]);
			this.LayerMiddle.AddChild(WorkspaceScrollParent["spill3"]);
			this.LayerMiddle.AddChild(WorkspaceScrollParent["spill4"]);

			//Spawn the Food
			SpawnNewFood();

			DisplayObject benchStart = WorkspaceScrollParent["benchStartPiece"];
			DisplayObject benchEnd = WorkspaceScrollParent["benchEndPiece"];
			ImageDisplayObject benchStartImage = Food.GetFirstImageDisplayObject(benchStart);
			ImageDisplayObject benchEndImage = Food.GetFirstImageDisplayObject(benchEnd);
			if (benchStartImage != null)
			{
				benchStartImage.ShrinkUVs(4);
			}
			if (benchEndImage != null)
			{
				benchEndImage.ShrinkUVs(4);
			}

			// Each station reports tool mode changes to both the game scene and this workspace.
			this.DryStation = new DryStation(WorkspaceScrollParent["dryStation"], gameScene);
			this.DryStation.OnToolModeChanged += gameScene.OnToolModeChanged;
			this.DryStation.OnToolModeChanged += OnToolModeChanged;
			LayerLower.AddChild(this.DryStation.View);
			this.Add(this.DryStation);

			this.WetStation = new WetStation(WorkspaceScrollParent["wetStation"], gameScene);
			this.WetStation.OnToolModeChanged += gameScene.OnToolModeChanged;
			this.WetStation.OnToolModeChanged += OnToolModeChanged;
			LayerLower.AddChild(this.WetStation.View);
			this.Add(this.WetStation);

			this.CookingStation = new CookingStation(WorkspaceScrollParent["cookingStation"], gameScene);
			this.CookingStation.OnToolModeChanged += gameScene.OnToolModeChanged;
			this.CookingStation.OnToolModeChanged += OnToolModeChanged;
			LayerLower.AddChild(this.CookingStation.View);
			this.Add(this.CookingStation);

			this.DecoratingStation = new DecoratingStation(WorkspaceScrollParent["decoratingStation"], gameScene);
			this.DecoratingStation.OnToolModeChanged += gameScene.OnToolModeChanged;
			this.DecoratingStation.OnToolModeChanged += OnToolModeChanged;
			LayerLower.AddChild(this.DecoratingStation.View);
			this.Add(this.DecoratingStation);

			this.EatingStation = new EatingStation(WorkspaceScrollParent["eatingStation"], gameScene);
			this.EatingStation.OnToolModeChanged += gameScene.OnToolModeChanged;
			this.EatingStation.OnToolModeChanged += OnToolModeChanged;
			LayerLower.AddChild(this.EatingStation.View);
			this.Add(this.EatingStation);

			this.SpawnNewDecorationLayer();
		}

		#region Display 

		public AnimatedDisplayObject WorkSpaceScene { get; private set; }

		/// <summary>
		/// The "workSpace" child of the scene, parent of the layers
		/// </summary>
		public DisplayObject WorkspaceScrollParent { get; private set; }

		/// <summary>
		/// Holds the station views and always remains 100% visible.
		/// </summary>
		public DisplayObject LayerLower { get; private set; }
		/// <summary>
		/// Holds the spill images; faded out while a tool is in use.
		/// </summary>
		public DisplayObject LayerMiddle { get; private set;}
		/// <summary>
		/// The (only) current Food in the workspace
		/// </summary>
		public Food Food { get; private set; }
		/// <summary>
		/// The currently active tool
		/// </summary>
		public Station ActiveStation { get; private set; }
		public DryStation DryStation { get; private set; }
		public WetStation WetStation { get; private set; }
		public CookingStation CookingStation { get; private set; }
		public DecoratingStation DecoratingStation { get; private set; }
		public EatingStation EatingStation { get; private set; }
		public System.Drawing.Rectangle DecorationRect { get; private set; }
		public RenderTextureDisplayObject DecorationLayer { get; private set; }
		public bool DecorationLayerMutated { get; set; }
		#endregion

		/// <summary>
		/// Getter for current station tool mode
		/// </summary>
		public Station.ToolMode ActiveToolMode
		{
			get
			{
				if (ActiveStation != null)
				{
					return this.ActiveStation.Mode;
				}
				else
				{
					return Station.ToolMode.None;
				}
			}
		}

		#region Spawning and disposing

		/// <summary>
		/// Creates a screen-sized render texture added after the food view, so it draws above the
		/// food. It is registered for disposal with this node.
		/// </summary>
		public void SpawnNewDecorationLayer()
		{
			Size s = new Size(this.graphicsEngine.Screen.Width, this.graphicsEngine.Screen.Height);

			DecorationRect = new System.Drawing.Rectangle(Point.Empty, s);
			DecorationLayer = new RenderTextureDisplayObject(DecorationRect, this.graphicsEngine.Screen.ContentScale);
			AddDisposable(DecorationLayer);

			DecorationLayer.Clear();
			this.WorkSpaceScene.AddChild(DecorationLayer);
		}

		public void SpawnNewFood()
		{
			// Disposing first keeps at most one Food in the scene.
			DisposeFood();

			this.Food = new Food(gameScene);
			this.WorkSpaceScene.AddChild(Food.View);
			this.Add(this.Food);
		}

		public void DisposeFood()
		{
			if (Food != null)
			{
				Food.View.RemoveFromParent();
				Remove(Food, true);
				Food.Dispose();
				Food = null;
			}
		}

		#endregion

		#region Tool mode changed

		/// <summary>
		/// Brings the station to the front and fades the middle layer when a tool mode changes
		/// </summary>
		public void OnToolModeChanged(Station station, Station.ToolMode mode)
		{
			// Any active mode raises the station and fades the spills out over 10 frames. None
			// fades them back in over 15 frames after a 5-frame delay.
			if (mode != Station.ToolMode.None)
			{
				// make sure station is the top most view, by moving it to the end of its parent
				station.View.Parent.AddChild(station.View);
				// fade out the middle layer
				Tween(LayerMiddle, new { Alpha = 0f }, EasingFuncs.SinEaseOut(10));
			} else
			{
				Tween(LayerMiddle, new { Alpha = 1f }, EasingFuncs.SinEaseIn(15), delay: 5);
			}
		}

		#endregion

		#region Entering/Exiting stations

		/// <summary>
		/// Re-entering the current station does nothing. Otherwise it exits the old station and
		/// cancels pending tweens before moving the food, so no old tween keeps driving Lift.
		/// </summary>
		public void EnterStation(Station.StationType stationType, bool animateFoodLanding)
		{
			if (this.ActiveStation == null || ActiveStation.Type != stationType)
			{
				// if previosly in a station, fire exit logic
				ExitActiveStation();
				// cancel any lifts/lands in progress
				cancelFoodTweens();

				// The global position is read before reparenting so the food stays where it is on
				// screen.
				this.ActiveStation = GetStation(stationType);
				// note we need this before re-parenting the food
				PointF foodGlobal = Food.View.LocalToGlobal(0, 0);
				// parent it for new location in the new Station
				ActiveStation.LayerMiddle.AddChild(Food.View);
				// This week we just want to snap it to the new position, why not!
				Food.View.Position = ActiveStation.View.GlobalToLocal(foodGlobal);
				// prevent lifts
				this.liftingUp = false;
				Food.AssessFoodToGather(false);

				// With a landing animation, the slider prompt waits the same 30 frames as the
				// landing tween.
				int delay = 0;
				if (animateFoodLanding)
				{
					delay += 30;
					liftFrom = 0;
					// save last pos
					liftTo = Food.View.Y;
					// The food slides to X 0 while Lift runs to 0. Because liftTo is its current
					// Y, the drop starts from where the food stands when Lift is 1, and ends at Y
					// = liftFrom = 0.
					moveToMiddleTween = Tween(Food.View, new { X = 0f }, EasingFuncs.SinEaseIn(30), completed:()=> { moveToMiddleTween = null; });
					liftTween = Tween(this, new { Lift = 0f }, EasingFuncs.SinEaseIn(30), completed: 
					()=> {
						if(Food.IsEdible)
							gameScene.PlaySFX("sfx.chopping.softthud");
						ActiveStation.FoodLanded(); liftTween = null; });
				} else {
					// Without animation, the food snaps to the origin; setting Lift to 0 applies Y
					// = liftFrom = 0.
					Food.View.Position = PointF.Empty;
					liftFrom = 0f;
					liftTo = Food.View.Y;
					this.Lift = 0f;
				}

				this.ActiveStation.ActivateStation();
				// reset cooking back to off
				if (ActiveStation != CookingStation)
				{
					// The heat is switched off whenever the new station is not the cooking
					// station.
					CookingStation.TransitionToHeatSetting(App1.Core.CookingStation.HeatSetting.Off);
				}

				Dispatch.InFrames(delay, () => {
					// Rechecked inside the callback because the active station may change during
					// the delay.
					if (ActiveStation != null && ActiveStation.Type == Station.StationType.Cooking)
					{
						(ActiveStation as CookingStation).AnimateSliderPrompt();
					}
				});
			}
		}

		/// <summary>
		/// Deactivates the station, moves the food back into the scene at the same screen position,
		/// and lifts it to Y 180 over 30 frames.
		/// </summary>
		public void ExitActiveStation()
		{
			if (ActiveStation != null)
			{
				cancelFoodTweens();

				ActiveStation.DeactivateStation();

				// note we need this before re-parenting the food
				PointF foodGlobal = Food.View.LocalToGlobal(0, 0);
				// parent it back in the workspace scene
				this.WorkSpaceScene.AddChild(Food.View);
				// This week we just want to snap it to the new position, why not!
				Food.View.Position = this.WorkSpaceScene.GlobalToLocal(foodGlobal);

				this.liftFrom = Food.View.Y;
				this.liftTo = 180f;
				this.liftingUp = true;
				Food.AssessFoodToGather(true);
				if(Food.IsEdible)
					gameScene.PlaySFX("sfx.chopping.softthud");
				liftTween = Tween(this, new { Lift = 1f }, EasingFuncs.SinEaseOut(30), completed:()=> { liftTween = null;});

				this.ActiveStation = null;
			}
		}

		private float lift;
		private bool liftingUp;
		private float liftFrom;
		private float liftTo;
		/// <summary>
		/// Interpolates the food's Y between liftFrom and liftTo. For example, from 40 to 180 with
		/// Lift 0.25 gives Y 75. The setter needs Food to be non-null.
		/// </summary>
		public float Lift { get { return lift; } set { lift = value; Food.View.Y = liftFrom + ((liftTo - liftFrom) * value); Food.UpdateFoodGather(value, liftingUp); } }

		Tween moveToMiddleTween;
		Tween liftTween;

		/// <summary>
		/// Sometimes cancelling food tweens is necessary when entering and exiting a station etc.
		/// </summary>
		void cancelFoodTweens()
		{
			// The fields are nulled after cancelling so a later call does not cancel the same
			// tween again.
			if (moveToMiddleTween != null)
			{
				TweenManager.CancelTween(moveToMiddleTween);
				moveToMiddleTween = null;
			}
			if (liftTween != null)
			{
				TweenManager.CancelTween(liftTween);
				liftTween = null;
			}
		}

		#endregion

		#region Logic cycle

		public override void Update()
		{
			base.Update();
		}

		#endregion


		#region Retrieval

		/// <summary>
		/// Returns null for any type not listed.
		/// </summary>
		public Station GetStation(Station.StationType type)
		{
			switch (type)
			{
				case Station.StationType.Dry: return this.DryStation;
				case Station.StationType.Wet: return this.WetStation;
				case Station.StationType.Cooking: return this.CookingStation;
				case Station.StationType.Decorating: return this.DecoratingStation;
				case Station.StationType.Eating: return this.EatingStation;
			}
			return null;
		}

		#endregion

		#region Disposing

		public override void Dispose ()
		{
			base.Dispose();
		}

		#endregion
	}
}
