using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Android.Media;
using Android.OS;
using Millipede.Core;
using Millipede.Core.Data;
using TK421;

namespace App1.Core
{
	public class WetStation : Station
	{
		public enum ElectricMixerSpeed
		{
			None,
			Speed1,			
			Speed2,			
			Speed3,			
		}
			
		public enum WetStationHitResult
		{
			None,
			HitMixingBowl,
		}

		public enum ElectricMixerAnimationState
		{
			None,
			Off,			// Electric mixer not working
			Mixing,			// Mixing
		}

		public enum ElectricMixerDragState
		{
			None,
			Stationary,		// Arm is in the correct resting place and not dragging, kicks off a tween for Transitioning
			Dragging,		// In the middle of a drag, fixes us to a new point
			Transitioning,	// Tweening to the stationary position
		}

		private const float MixingBowlBuffer = 5f;			// How much wiggle room for the mixing bowl touch
		private const float ElectricHeadBuffer = 24f;		// How much wiggle room for the electric head touch
		private const float ElectricWhiskBuffer = 14f;		// How much wiggle room for the whisk head touch

		private const float ElectricArmOffAngle = 0.45f;		// The angle to rest the arm in when not mixing

		private const float ElectricSpeedButtonBuffer = 3f;				// How much extra room to give the speed buttons
		private const float ElectricMixerSpeedMin = 0.05f;				// The lower speed for the speed 1
		private const float ElectricMixerSpeedMax = 0.2f;				// The upper limit of the speed (1.0 would be really fast)
		/// <summary>
		/// At 1/60 per update, the speed percent ramps from 0 to 1 in 60 updates. The slow-down
		/// increment of about 1/18 brings it back to 0 in 18 updates.
		/// </summary>
		private const float ElectricMixerSpeedUpIncrement = 0.016666668f;				// How much to increase the current speed by
		private const float ElectricMixerSlowDownIncrement = 0.055555552f;			// How much to slow down

		private int looseItemCount;
		private bool didSomethingInteresting;

		private Button mixingBowlButton;
		private Button electricMixerButton;
		private Button speedButton1;
		private Button speedButton2;
		private Button speedButton3;
		private TouchArea stationTouchArea;
		private ImageDisplayObject mixingBowlMask;

		public ElectricMixerSpeed Speed { get; private set; }			// Which stage of speed are we currently at? (1 = slow, 3 = fast.)

		public DisplayObject MixingBowl { get; private set; }			// The mixing bowl found within the clip

		private DisplayObject electricMixer;							// The electric mixer object (a bit of a misnomer, as it contains only one of the things - the mixing stick)
		private DisplayObject electricMixerBase;						// The electric mixer base
		private PointF electricMixerInitPos;							// Where the electric mixer was to start off with (used for the zoom effects)
		private PointF electricMixerBaseInitPos;						// As above but for the base
		private AnimatedDisplayObject electricMixerArm;					// The mixing arm that sticks out of the electric mixer base
		private ElectricMixerDragState electricMixerDragState;			// The current drag state (whether we are being dragged or not
		private ElectricMixerAnimationState electricMixerAnimationState;// Whether the mixing animations are running
		private Tween electricMixerArmTween;							// The tween for if we are springing back to the stationary place

		private TouchArea headTouchArea;								// This is the head of the electric mixer. Let the food propagate...
		private TouchArea whiskTouchArea;								// This is the spinning whisk. SMASH!

		private PointF dragStartTouch;									// Used to calculate where the touch moved to in relation to where it first started
		private float dragStartRotation;								// Used to calculate where the touch moved to in relation to where it first started
		private float armStartRotation;									// The rotation of the arm at the start of the drag

		private float previousMixRotation;								// The last rotation that we checked when we were mixing the food with our fingers

		private DisplayObject head;										// A little marker on the whisk to show us what things need to get chopped up
		private DisplayObject whisk;
		private DisplayObject whiskMarker;

		private float electricMixerSpeedPercent;						// Where in the min-max range the mixer is currently

		private RectangleF mixingBowlTouchBounds;

		private bool mixingActive;

		private bool mainViewEnabled;
		private int delayItemBreakdown;

		public WetStation(DisplayObject clip, GameScene gameScene)
			: base(StationType.Wet, clip, gameScene)
		{
			// Start the mask off
			mixingBowlMask = clip[ "mixingBowlMask" ] as ImageDisplayObject;
			// The mask stays hidden. It is only used as LayerMiddle's mask once food lands.
			mixingBowlMask.Visible = false;
			Shader shader = graphicsEngine.EffectManager.LoadEffect( "Shader.vsh", "DiscardShader.fsh", true );
			mixingBowlMask.Shader = shader;


			// Get our bits and bobs
			MixingBowl = clip[ "mixingBowl" ];

			electricMixer = clip[ "electricMixer" ];
			electricMixerBase = clip[ "electricMixerBase" ];

			electricMixerInitPos = electricMixer.Position;
			electricMixerBaseInitPos = electricMixerBase.Position;

			electricMixerArm = electricMixer[ "arm" ] as AnimatedDisplayObject;

			head = electricMixerArm[ "head" ];
			whisk = electricMixerArm[ "whisk" ];
			whiskMarker = whisk[ "whiskMarker" ];
			whiskMarker.Visible = false;

			mixingBowlTouchBounds = MilliMath.ExpandFromCenter( MixingBowl.GetBounds( null ), MixingBowlBuffer );

			mixingBowlButton = AddButton( MixingBowl, mixingBowlTouchBounds, b => ActivateToolMode( ToolMode.Mixing ) );
			electricMixerButton = AddButton( electricMixer, MilliMath.ExpandFromCenter( electricMixer.GetBounds( null ), MixingBowlBuffer ), b => ActivateToolMode( ToolMode.Mixing ) );

			// The speed buttons, slightly expanded.
			AnimatedDisplayObject speedButtonClip1 = electricMixer[ "electricMixerSpeed1" ] as AnimatedDisplayObject;
			AnimatedDisplayObject speedButtonClip2 = electricMixer[ "electricMixerSpeed2" ] as AnimatedDisplayObject;
			AnimatedDisplayObject speedButtonClip3 = electricMixer[ "electricMixerSpeed3" ] as AnimatedDisplayObject;

			RectangleF speedButtonBounds1 = MilliMath.ExpandFromCenter( speedButtonClip1.GetBounds( null ), ElectricSpeedButtonBuffer );
			RectangleF speedButtonBounds2 = MilliMath.ExpandFromCenter( speedButtonClip2.GetBounds( null ), ElectricSpeedButtonBuffer );
			RectangleF speedButtonBounds3 = MilliMath.ExpandFromCenter( speedButtonClip3.GetBounds( null ), ElectricSpeedButtonBuffer );

			speedButton1 = AddButton( speedButtonClip1, speedButtonBounds1, b => changeElectricMixerSpeed( ElectricMixerSpeed.Speed1, true ) );
			speedButton2 = AddButton( speedButtonClip2, speedButtonBounds2, b => changeElectricMixerSpeed( ElectricMixerSpeed.Speed2, true ) );
			speedButton3 = AddButton( speedButtonClip3, speedButtonBounds3, b => changeElectricMixerSpeed( ElectricMixerSpeed.Speed3, true ) );

			// We are stealing these buttons from the main views, so we don't need their sounds to be going off...
			speedButton1.DisableButtonSounds = true;
			speedButton2.DisableButtonSounds = true;
			speedButton3.DisableButtonSounds = true;

			// Touch area across the whole station
			stationTouchArea = AddTouchArea( View );
			stationTouchArea.OnTouchDown += onStationTouchDown;
			stationTouchArea.OnTouchMove += onStationTouchMove;
			stationTouchArea.OnTouchUp += onStationTouchUp;
			stationTouchArea.OnTouchCancel += onStationTouchCancel;

			// Add in our touch areas for the electric stuff.

			// Expand our bounds
			headTouchArea = AddTouchArea( head, ElectricHeadBuffer );
			whiskTouchArea = AddTouchArea( whisk, ElectricWhiskBuffer );
			
			changeElectricMixerDragState( ElectricMixerDragState.Stationary );
			changeElectricMixerAnimationState( ElectricMixerAnimationState.Off );

			Zoom = 0f;

			refreshButtons();

			// Speed begins as None, so this call always changes it, and so always sets the button
			// frames. It passes false so that no button sound plays at start-up.
			changeElectricMixerSpeed( ElectricMixerSpeed.Speed1, false );
		}

		/// <summary>
		/// Speed2 gives 0.2 - (0.2 - 0.05) / 2 = 0.125. Speed3 is a fixed 0.22, and every other
		/// value, including None, falls back to the minimum.
		/// </summary>
		private float getRotationSpeed( ElectricMixerSpeed speed )
		{
			if ( speed == ElectricMixerSpeed.Speed3 )
			{
				return 0.22f;
			}
			else if ( speed == ElectricMixerSpeed.Speed2 )
			{
				return ElectricMixerSpeedMax - ( ( ElectricMixerSpeedMax - ElectricMixerSpeedMin ) / 2f );
			}
			else
			{
				return ElectricMixerSpeedMin;
			}
		}		

		public override bool DidSomethingInteresting()
		{
			// The station counts as interesting if a flag was set, or if the loose item count
			// differs from the snapshot taken in ActivateToolMode.
			return didSomethingInteresting || ( gameScene.WorkSpace.Food.LooseItems.Count != looseItemCount );
		}

		public override void ActivateStation()
		{
			base.ActivateStation();

			gameScene.ShowTray( GameScene.TrayType.Wet );
		}

		public override void DeactivateStation()
		{
			base.DeactivateStation();

			// Kill off any movements...
			RemoveAllMovementTweens();

			LayerMiddle.MaskObject = null;

			gameScene.HideTray( GameScene.TrayType.Wet );

			gameScene.WorkSpace.Food.RenderWetLayer();
		}

		public override void FoodLanded()
		{
			base.FoodLanded();

			// Tuck everything in the dish
			LayerMiddle.MaskObject = mixingBowlMask;

			// Push our loose items into the bowl
			foreach ( LooseItem looseItem in gameScene.WorkSpace.Food.LooseItems )
			{
				// How close are we to the edge of the bowl? From that, push us a little towards the front and squash us a bit
				float f = MilliMath.Length( MilliMath.Subtract( new PointF( 0f, -10f ), looseItem.SliceablePosition ) );

				float p = 1f - MilliMath.Clamp( ( f - 5f ) / 80f, 0.15f, 1f );

				float y = looseItem.SliceablePosition.Y + 26f * p;

				looseItem.SetSlicableBounds();

				looseItem.MoveLooseItem( new PointF( looseItem.SliceablePosition.X * (1f - 0.4f * p ), y ), MilliMath.RandomInt( 15, 30 ), true );
			}
		}

		/// <summary>
		/// Handler subscription relies on this running only when mainViewEnabled flips (and once in
		/// the constructor while it is false). Because of that, each add is matched by one remove
		/// and handlers are never doubled.
		/// </summary>
		private void refreshButtons()
		{
			if ( mainViewEnabled )
			{
				mixingBowlButton.Enabled = true;
				electricMixerButton.Enabled = true;

				speedButton1.Enabled = false;
				speedButton2.Enabled = false;
				speedButton3.Enabled = false;

				// De-activate the electric mixer if the station is active but the tools aren't out...
				headTouchArea.OnTouchDown -= onHeadTouchDown;
				headTouchArea.OnTouchUp -= onHeadTouchUp;
				headTouchArea.OnTouchCancel -= onHeadTouchCancel;

				whiskTouchArea.OnTouchDown -= onWhiskTouchDown;
				whiskTouchArea.OnTouchUp -= onWhiskTouchUp;
				whiskTouchArea.OnTouchCancel -= onWhiskTouchCancel;
			}
			else
			{
				mixingBowlButton.Enabled = false;
				electricMixerButton.Enabled = false;

				speedButton1.Enabled = true;
				speedButton2.Enabled = true;
				speedButton3.Enabled = true;

				// While a tool is out or the station is inactive, a running mixer is stopped and a
				// held arm springs back to rest.
				if ( electricMixerAnimationState == ElectricMixerAnimationState.Mixing )
				{
					changeElectricMixerAnimationState( ElectricMixerAnimationState.Off );
				}

				if ( electricMixerDragState == ElectricMixerDragState.Dragging )
				{
					changeElectricMixerDragState( ElectricMixerDragState.Transitioning );
				}

				headTouchArea.OnTouchDown += onHeadTouchDown;
				headTouchArea.OnTouchUp += onHeadTouchUp;
				headTouchArea.OnTouchCancel += onHeadTouchCancel;

				whiskTouchArea.OnTouchDown += onWhiskTouchDown;
				whiskTouchArea.OnTouchUp += onWhiskTouchUp;
				whiskTouchArea.OnTouchCancel += onWhiskTouchCancel;
			}
		}

		private void changeElectricMixerSpeed( ElectricMixerSpeed speed, bool userInitiated = false )
		{
			if ( Speed != speed )
			{
				Speed = speed;

				if ( userInitiated )
				{
					gameScene.PlaySFX( "sfx.mixing.button", 1.0f );
				}

				refreshElectricMixerSpeedButtons();
			}
		}

		private void refreshElectricMixerSpeedButtons()
		{
			// None is dropped because it has no button. getSpeedButton returns null for it, so
			// Speed must not be None when this runs.
			List<ElectricMixerSpeed> allSpeeds = new List<ElectricMixerSpeed> ( Enum.GetValues( typeof( ElectricMixerSpeed ) ) as ElectricMixerSpeed[] );
			allSpeeds.Remove( ElectricMixerSpeed.None );

			foreach ( ElectricMixerSpeed s in allSpeeds )
			{
				getSpeedButton( s ).SetFrames( 1, 1 );
			}

			getSpeedButton( Speed ).SetFrames( 2, 2 );
		}

		private Button getSpeedButton( ElectricMixerSpeed speed )
		{
			switch ( speed )
			{
				case ElectricMixerSpeed.Speed1:
					return speedButton1;
				case ElectricMixerSpeed.Speed2:
					return speedButton2;
				case ElectricMixerSpeed.Speed3:
					return speedButton3;
			}

			return null;
		}

		private void changeElectricMixerDragState( ElectricMixerDragState electricMixerDragState )
		{
			// Any pending spring-back tween is cancelled on every state change. Otherwise its
			// completion would force Stationary in the middle of a new drag.
			if ( this.electricMixerDragState != electricMixerDragState )
			{
				if ( electricMixerArmTween != null )
				{
					TweenManager.CancelTween( electricMixerArmTween, false );
					electricMixerArmTween = null;
				}

				this.electricMixerDragState = electricMixerDragState;

				switch ( electricMixerDragState )
				{
					case ElectricMixerDragState.Stationary:
						{
							electricMixerArm.Rotation = ElectricArmOffAngle;
						}
						break;
					case ElectricMixerDragState.Dragging:
						break;
					case ElectricMixerDragState.Transitioning:
						{
							// The arm eases back to the rest angle. On completion it becomes
							// Stationary, which snaps the rotation exactly to ElectricArmOffAngle.
							electricMixerArmTween = Tween( electricMixerArm, new { Rotation = ElectricArmOffAngle }, EasingFuncs.CircEaseOut( 45 ), RepeatMode.None, 0, null, null,
																() =>
																{
																	changeElectricMixerDragState( ElectricMixerDragState.Stationary );
																}, false );
						}
						break;
				}
			}
		}

		private void changeElectricMixerAnimationState( ElectricMixerAnimationState electricMixerAnimationState )
		{
			if ( this.electricMixerAnimationState != electricMixerAnimationState )
			{
				this.electricMixerAnimationState = electricMixerAnimationState;

				switch ( electricMixerAnimationState )
				{
					case ElectricMixerAnimationState.Off:
						electricMixerArm.GotoAndStop( "off" );

						audioEngine.ClearSound( "sfx.mixing.slow" );
						audioEngine.ClearSound( "sfx.mixing.medium" );
						audioEngine.ClearSound( "sfx.mixing.fast" );

						break;
					case ElectricMixerAnimationState.Mixing:
						electricMixerArm.GotoAndPlay( "mixing" );

						if ( Speed == ElectricMixerSpeed.Speed1 )
						{
							gameScene.PlaySFX( "sfx.mixing.slow", 0.5f );
						}
						else if ( Speed == ElectricMixerSpeed.Speed2 )
						{
							gameScene.PlaySFX( "sfx.mixing.medium", 0.5f );
						}
						else if ( Speed == ElectricMixerSpeed.Speed3 )
						{
							gameScene.PlaySFX( "sfx.mixing.fast", 0.5f );
						}

						break;
				}
			}
		}

		private void onHeadTouchDown( TouchArea touchArea )
		{
			if ( touchArea.TouchPosition == null )
			{
				return;
			}

			// Do not accept a touch that is on one of the speed buttons

			RectangleF speedButtonBounds = MilliMath.ExpandFromCenter( speedButton1.DisplayObject.GetBounds( head ), ElectricSpeedButtonBuffer );

			if ( speedButtonBounds.Contains( touchArea.TouchPosition.Value ) )
			{
				return;
			}

			if ( electricMixerAnimationState == ElectricMixerAnimationState.Off )
			{
				changeElectricMixerAnimationState( ElectricMixerAnimationState.Mixing );
			}
		}

		private void onHeadTouchUp( TouchArea touchArea )
		{
			// Mixing continues while the whisk is still held, even after the head is released.
			if ( whiskTouchArea.IsTouched && electricMixerAnimationState == ElectricMixerAnimationState.Mixing )
			{
				return;
			}

			// Do not accept a touch that is on one of the speed buttons

			RectangleF speedButtonBounds = MilliMath.ExpandFromCenter( speedButton1.DisplayObject.GetBounds( head ), ElectricSpeedButtonBuffer );

			if ( speedButtonBounds.Contains( touchArea.TouchPosition.Value ) )
			{
				return;
			}

			if ( electricMixerAnimationState == ElectricMixerAnimationState.Mixing )
			{
				changeElectricMixerAnimationState( ElectricMixerAnimationState.Off );
			}
		}

		private void onHeadTouchCancel( TouchArea touchArea )
		{
			onHeadTouchUp( touchArea );
		}

		private void onWhiskTouchDown( TouchArea touchArea )
		{
			if ( electricMixerAnimationState == ElectricMixerAnimationState.Off )
			{
				changeElectricMixerAnimationState( ElectricMixerAnimationState.Mixing );
			}
		}

		private void onWhiskTouchUp( TouchArea touchArea )
		{
			if ( electricMixerAnimationState == ElectricMixerAnimationState.Mixing )
			{
				// Ignore this touch if we are still touching the head
				if ( headTouchArea.IsTouched )
				{
					return;
				}

				changeElectricMixerAnimationState( ElectricMixerAnimationState.Off );
			}
		}

		private void onWhiskTouchCancel( TouchArea touchArea )
		{
			onWhiskTouchUp( touchArea );
		}

		private void onStationTouchDown( TouchArea touchArea )
		{
			if ( touchArea.TouchPosition == null )
			{
				return;
			}
		}

		private void onStationTouchMove( TouchArea touchArea )
		{
			if ( touchArea.TouchPosition == null )
			{
				return;
			}

			if ( Mode == ToolMode.Mixing && ToolModeActive )
			{
				// Mixing (with the finger) mode
				if ( gameScene.WorkSpace.Food.IsEdible && !mixingActive && electricMixerAnimationState != ElectricMixerAnimationState.Mixing )
				{
					// See if the touch is in the mixing bowl
					if ( mixingBowlTouchBounds.Contains( touchArea.TouchPosition.Value ) )
					{
						mixingActive = true;

						gameScene.PlaySFX( "sfx.mixing.finger", 0.5f );

						PointF mixVector = MilliMath.Subtract( touchArea.TouchPosition.Value, MixingBowl.Position );

						// This seeds the previous angle, so the first rotation applied is measured
						// from this touch.
						previousMixRotation = (float)( Math.Atan2( mixVector.Y, mixVector.X ) );
					}
				}

				if ( mixingActive )
				{
					PointF mixVector = MilliMath.Subtract( touchArea.TouchPosition.Value, MixingBowl.Position );

					float mixRotation = (float)Math.Atan2( mixVector.Y, mixVector.X );

					float mixDelta = ( mixRotation - previousMixRotation );

					// Atan2 jumps by 2π when the touch crosses the negative X axis. These loops
					// keep the delta within ±3π/2. For example, going from 3.1 to -3.1 gives a raw
					// delta of -6.2, which wraps to about +0.08.
					while ( mixDelta > Math.PI + ( Math.PI / 2 ) )
					{
						mixDelta -= (float)( Math.PI * 2 );
					}

					while ( mixDelta < -Math.PI - ( Math.PI / 2 ) )
					{
						mixDelta += (float)( Math.PI * 2 );
					}

					previousMixRotation = mixRotation;

					gameScene.WorkSpace.Food.RotateFoodAroundPoint( mixDelta, MixingBowl.Position );
				}
				else
				{
					// Electric beater mode
					if ( ( electricMixerDragState == ElectricMixerDragState.Stationary )
							|| ( electricMixerDragState == ElectricMixerDragState.Transitioning ) )
					{
						// The start point is refreshed on every move until a drag begins, and a
						// drag only begins while the mixer is running.
						dragStartTouch = touchArea.TouchPosition.Value;

						// Only drag the arm if the electric mixer is actually mixing
						if ( electricMixerAnimationState == ElectricMixerAnimationState.Mixing )
						{
							armStartRotation = electricMixerArm.Rotation;

							// This is the arm's pivot, converted into View space to match the
							// touch position.
							PointF startDelta = MilliMath.Subtract( dragStartTouch, View.GlobalToLocal( electricMixerArm.LocalToGlobal( 0f, 0f ) ) );

							dragStartRotation = (float)Math.Atan2( startDelta.Y, startDelta.X );

							// Both the start and current drag angles are shifted to at most
							// ElectricArmOffAngle, so they sit on the same branch and their
							// difference does not jump by 2π.
							while ( dragStartRotation > ElectricArmOffAngle )
							{
								dragStartRotation -= (float)( Math.PI * 2 );
							}

							changeElectricMixerDragState( ElectricMixerDragState.Dragging );
						}
					}

					if ( electricMixerDragState == ElectricMixerDragState.Dragging )
					{
						PointF delta = MilliMath.Subtract( touchArea.TouchPosition.Value, View.GlobalToLocal( electricMixerArm.LocalToGlobal( 0f, 0f ) ) );

						float dragRotation = (float)Math.Atan2( delta.Y, delta.X );

						while ( dragRotation > ElectricArmOffAngle )
						{
							dragRotation -= (float)( Math.PI * 2 );
						}

						float rotationDelta = dragRotation - dragStartRotation;

						// The arm is limited to between 0 and its resting angle of 0.45, which
						// means it can only swing inward from rest.
						electricMixerArm.Rotation = MilliMath.Clamp( armStartRotation + rotationDelta, 0f, ElectricArmOffAngle );
					}
				}
			}
		}

		private void onStationTouchUp( TouchArea touchArea )
		{
			if ( electricMixerDragState == ElectricMixerDragState.Dragging )
			{
				changeElectricMixerDragState( ElectricMixerDragState.Transitioning );
			}

			if ( mixingActive )
			{
				audioEngine.ClearSound( "sfx.mixing.finger" );
				mixingActive = false;
			}
		}

		private void onStationTouchCancel( TouchArea touchArea )
		{
			onStationTouchUp( touchArea );
		}

		public override void ActivateToolMode( ToolMode mode )
		{
			if ( Mode != mode )
			{
				// Reset our test as to whether we did anything...
				didSomethingInteresting = false;
				// This snapshot is the baseline that DidSomethingInteresting compares against.
				looseItemCount = gameScene.WorkSpace.Food.LooseItems.Count;
				gameScene.HideTray( GameScene.TrayType.Wet );

				base.ActivateToolMode( mode );

				gameScene.refreshScrollEnabled();
			}
		}

		public override void ExitToolMode()
		{
			if ( Mode != ToolMode.None )
			{
				gameScene.ShowTray( GameScene.TrayType.Wet );

				base.ExitToolMode();
			}
		}

		protected override void setZoom( float percent )
		{
			base.setZoom( percent );

			// At zoom 0 the mixer and its base sit 100 units right of their authored X. At zoom 1
			// they are exactly at it.
			electricMixer.X = electricMixerInitPos.X + ( 100f * (1f - percent) );
			electricMixerBase.X = electricMixerBaseInitPos.X + ( 100f * (1f - percent) );
		}

		public void UserAddedWetItem()
		{
			didSomethingInteresting = true;
		}

		public void UserMixed()
		{
			didSomethingInteresting = true;
		}

		private bool isMainViewEnabled()
		{
			// The main view means the station is active with no tool mode selected.
			return Activated && Mode == ToolMode.None;
		}

		public override void Update()
		{
			base.Update();

			// Housekeeping so the buttons change state if our main view state has changed...
			bool mainViewCheck = isMainViewEnabled();

			if ( mainViewEnabled != mainViewCheck )
			{
				mainViewEnabled = mainViewCheck;

				refreshButtons();
			}

			// Items only break down while the mixer is running and the arm has been swung in to
			// below 0.15 (the rest angle is 0.45).
			if ( electricMixerAnimationState == ElectricMixerAnimationState.Mixing && electricMixerArm.Rotation < 0.15f )
			{
				// This iterates over a snapshot, because AddLooseItem below grows the list during
				// the loop.
				foreach ( var looseItem in gameScene.WorkSpace.Food.LooseItems.ToArray() )
				{
					if ( MilliMath.ExpandFromCenter( looseItem.GetSlicableBounds(), 25f ).IntersectsWith( whiskMarker.GetBounds( looseItem.Sliceable ) ) )
					{
						// A single cooldown is shared by all items, so at most one item is split
						// or broken down per cooldown period.
						if ( delayItemBreakdown == 0 )
						{
							if ( looseItem.PromoteSibling() )
							{
								// Each split spawns six copies jittered up to ±15 on each axis.
								// The copies inherit cooked percent, scaling and stickiness.
								for ( int j = 0; j < 6; j++ )
								{
									var sliceable = new SliceableMulti( looseItem.Sliceable.SourceImage1.Texture, looseItem.Sliceable.SourceImage1, looseItem.Sliceable.SourceImage2 );
									sliceable.Scale = looseItem.Sliceable.Scale;
									looseItem.Sliceable.Parent.AddChild( sliceable );
									var looseItem2 = new LooseItem( gameScene, looseItem.State, sliceable, null );
									var startPos = looseItem.SliceablePosition;
									looseItem2.SliceablePosition = startPos;
									looseItem2.MoveLooseItem( MilliMath.Add( startPos, MilliMath.RandomFloat( -15f, 15f ), MilliMath.RandomFloat( -15f, 15f ) ), 8, false );
									looseItem2.SetCookedPercent( looseItem.CookedPercent );
									looseItem2.SupportsScaling = looseItem.SupportsScaling;
									looseItem2.Sticky = looseItem.Sticky;
									gameScene.WorkSpace.Food.AddLooseItem( looseItem2 );
								}

								// The cooldown drains by 1, 2 or 3 per update depending on speed.
								// This allows one breakdown roughly every 20, 10 or 7 updates.
								delayItemBreakdown = 20;
							}
							else if ( looseItem.BreakDown() )
							{
								delayItemBreakdown = 20;
							}
						}
					}
				}

				LimitNumberOfLooseItems();

				electricMixerSpeedPercent += ElectricMixerSpeedUpIncrement;
			}
			else
			{
				electricMixerSpeedPercent -= ElectricMixerSlowDownIncrement;
			}

			electricMixerSpeedPercent = MilliMath.Clamp( electricMixerSpeedPercent, 0f, 1f );

			// Food keeps turning while the percent decays after mixing stops, which gives the spin
			// a wind-down.
			if ( electricMixerSpeedPercent > 0f )
			{
				gameScene.WorkSpace.Food.RotateFoodAroundPoint( electricMixerSpeedPercent * getRotationSpeed( Speed ), MixingBowl.Position );
			}

			if ( Speed == ElectricMixerSpeed.Speed3 )
			{
				delayItemBreakdown -= 3;
			}
			else if ( Speed == ElectricMixerSpeed.Speed2 )
			{
				delayItemBreakdown -= 2;
			}
			else
			{
				delayItemBreakdown -= 1;
			}

			delayItemBreakdown = Math.Max( delayItemBreakdown, 0 );
		}

		public WetStationHitResult HitTestWetStation( WetItem item )
		{
			RectangleF itemBounds = item.ItemClip.GetBounds( mixingBowlButton.DisplayObject );

			// A hit needs the item's centre to lie inside the bowl's own bounds, without the touch
			// buffer. Both are measured in the bowl's space.
			if ( mixingBowlButton.DisplayObject.GetBounds( mixingBowlButton.DisplayObject ).Contains( MilliMath.Center( itemBounds ) ) )
			{
				return WetStationHitResult.HitMixingBowl;
			}

			return WetStationHitResult.None;
		}

		private void RemoveAllMovementTweens()
		{
			foreach ( var looseItem in gameScene.WorkSpace.Food.LooseItems )
			{
				looseItem.RemoveMovementTween();
			}
		}

		public override void Dispose()
		{
			RemoveAllMovementTweens();

			base.Dispose();
		}
	}
}
