/*
 * Drives an animated character through a state machine whose transitions are chained by
 * animation-completion callbacks. ChangeState tears down whatever ran before (idle coroutine,
 * tweens, snore sound) and then starts the labelled animation for the new state, usually returning
 * to Idle when it ends. Idle runs a coroutine that cycles through idle labels chosen from the game
 * scene's active station, cooking heat setting and food burn state. It rebuilds that list when the
 * station or heat changes. Items of interest open and close the mouth, Eat queues a reaction and a
 * callback, and Update places and scales the clip from the station zoom every frame.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Millipede.Core;
using TK421;

namespace App1.Core
{
	public class Boffo : AppNode
	{
		/// <summary>
		/// Source of the workspace, active station, cooking and decorating stations, and SFX
		/// playback that every state and idle decision reads.
		/// </summary>
		private GameScene gameScene;

		private PointF defaultPosition;

		private List<DisplayObject> itemsOfInterest;

		/// <summary>
		/// Reaction state set by Eat and consumed once by doReaction after the chewing or
		/// swallowing animation ends; it is reset to None as soon as it is read.
		/// </summary>
		private BoffoState queuedReaction;
		
		private string[] likes;
		
		private string[] dislikes;
		
		/// <summary>
		/// Index of the next entry in likes; it persists across meals so reactions rotate instead
		/// of repeating.
		/// </summary>
		private int likesCount;

		private int dislikesCount;

		/// <summary>
		/// Rotating index into the zoom-out reaction list; Update resets it to 0 whenever the
		/// active station type changes.
		/// </summary>
		private int zoomOutReactionCount;

		/// <summary>
		/// Handle of the running idle coroutine; at most one is kept, and every state change
		/// removes it.
		/// </summary>
		private Coroutine animationRoutine;

		/// <summary>
		/// Station type seen on the previous Update, used only to detect a station change.
		/// </summary>
		private Station.StationType currentStationType;

		private TouchArea touchArea;

		/// <summary>
		/// One-shot callbacks; each is cleared right after it is invoked, so it fires at most once
		/// per DoIntro or Eat call.
		/// </summary>
		private Action introOnComplete;

		private Action eatOnComplete;

		/// <summary>
		/// Flips on every zoom-out reaction at the Wet station so the extra reaction alternates
		/// between juggle and sing.
		/// </summary>
		private bool alternateJuggle;

		public Boffo(DisplayObject boffoSceneClip, PointF defaultPosition, GameScene gameScene) : base()
		{
			this.BoffoSceneClip = boffoSceneClip;
			this.defaultPosition = defaultPosition;
			this.gameScene = gameScene;

			// Cast with as, so this is null if the child named "boffo" is not an
			// AnimatedDisplayObject.
			this.AnimationsClip = boffoSceneClip["boffo"] as AnimatedDisplayObject;

			View.AddChild(boffoSceneClip);

			this.itemsOfInterest = new List<DisplayObject>();

			this.likes = new string[]
			{
				"boffoLikes",
				"boffoLove",
				"boffoBurp",
				"boffoMoar",
			};

			this.dislikes = new string[]
			{
				"boffoDislikes",
				"boffoHiccup",
				"boffoHate",
				"boffoFart",
			};

			// The touch area covers the whole View; onTouchDown narrows it further by touch
			// position.
			this.touchArea = AddTouchArea(View);
			this.touchArea.OnTouchDown += this.onTouchDown;
			
			AnimationsClip.AddSFX("sfx.boffo.wake", 3106, 1.0f, false);
		}

		public DisplayObject BoffoSceneClip { get; private set; }

		public AnimatedDisplayObject AnimationsClip { get; private set; }

		public BoffoState State { get; private set; }

		private void onTouchDown(TouchArea touchArea)
		{
			// Touches that report no position are ignored.
			if (!touchArea.TouchPosition.HasValue) return;

			if (this.gameScene.WorkSpace.ActiveStation != null && this.gameScene.WorkSpace.ActiveStation.Mode == Station.ToolMode.None)
			{
				// A tap wakes the character only when the active station has no tool mode selected
				// and the touch is above Y 150.
				if (touchArea.TouchPosition.Value.Y < 150)
				{
					ForceWakeUpIfAsleep();
				}
			}
		}

		public void ForceWakeUpIfAsleep()
		{
			// Going through None first makes the Idle change a real transition even if State is
			// already Idle, because ChangeState ignores same-state calls. This restarts the idle
			// coroutine, which sees the sleep label and plays the wake animation first.
			if (AnimationsClip.CurrentLabel == "boffoIdleSleep" || AnimationsClip.CurrentLabel == "boffoIdleSleepLoop")
			{
				ChangeState(BoffoState.None);
				ChangeState(BoffoState.Idle);
			}
		}

		public void ForceBurntFoodRecovery()
		{
			// Only acts while a burnt animation is on screen; otherwise the call does nothing.
			if (AnimationsClip.CurrentLabel == "boffoCookingBurntIntro" || AnimationsClip.CurrentLabel == "boffoCookingBurntLoop")
			{
				ChangeState(BoffoState.BurntFoodRecovery);
			}
		}

		public void Eat(BoffoState eatAction, BoffoState eatReaction, Action onComplete = null)
		{
			// The reaction and callback must be stored before ChangeState, because the eat
			// action's completion calls doReaction, which reads queuedReaction.
			this.queuedReaction = eatReaction;
			this.eatOnComplete = onComplete;
			ChangeState(eatAction);
		}

		public void DoIntro(Action onComplete)
		{
			this.introOnComplete = onComplete;

			ChangeState(BoffoState.Intro);
		}

		// Main state machine
		public void ChangeState(BoffoState state)
		{
			// Calls for the current state are ignored, so a state never restarts its own animation
			// through ChangeState.
			if (State != state)
			{
				removeAnimationRoutine();

				// Pending tweens are cancelled on every transition via TweenManager.CancelAll.
				TweenManager.CancelAll();

				this.audioEngine.ClearSound("sfx.boffo.snore");

				// State is set before the switch so that completion callbacks and refreshInterest
				// see the new state.
				State = state;

				switch (state)
				{
					case BoffoState.OffStage:
					{
						AnimationsClip.GotoAndStop("boffoIntro");
						break;
					}
					case BoffoState.Intro:
					{
						AnimationsClip.GotoAndPlay("boffoIntro", 0, delegate(AnimatedDisplayObject c) 
						{
							if (introOnComplete != null)
							{
								introOnComplete();
								introOnComplete = null;
							}

							ChangeState(BoffoState.Idle);
						});
						break;
					}
					case BoffoState.Idle:
					{
						// Starts the idle cycle and then checks interest; if items of interest
						// exist, refreshInterest switches straight to MouthOpen, which removes
						// this coroutine again.
						this.animationRoutine = AddCoroutine(this.idleSequence());

						refreshInterest();
						break;
					}
					case BoffoState.BurntFoodRecovery:
					{
						this.gameScene.PlaySFX("sfx.boffo.shakesoot");
						AnimationsClip.GotoAndPlay("boffoCookingBurntOutro", 0, delegate(AnimatedDisplayObject c) 
						{
							ChangeState(BoffoState.Idle);
						});
						break;
					}
					case BoffoState.FeedMe:
					{
						AnimationsClip.GotoAndPlay("boffoIdleFeedMe", 0, delegate(AnimatedDisplayObject c) 
						{
							ChangeState(BoffoState.Idle);
						});
						break;
					}
					case BoffoState.MouthOpen:
					{
						this.gameScene.PlaySFX("sfx.boffo.eatinganticipation");

						// Plays the start once and then switches to the loop label; nothing here
						// leaves MouthOpen, so it holds until another ChangeState.
						AnimationsClip.GotoAndPlay("boffoEatAnticStart", 0, delegate(AnimatedDisplayObject c) 
						{
							AnimationsClip.GotoAndPlay("boffoEatAnticLoop", -1);
						});
						break;
					}
					case BoffoState.MouthClosing:
					{
						AnimationsClip.GotoAndPlay("boffoEatIdleTransition", 0, delegate(AnimatedDisplayObject c) 
						{
							ChangeState(BoffoState.Idle);
						});
						break;
					}
					case BoffoState.EatActionChewing:
					{
						this.gameScene.PlaySFX("sfx.boffo.eatingchew");

						// Ending the chew hands off to doReaction, which moves to the queued
						// reaction or, if none was queued, to Idle.
						AnimationsClip.GotoAndPlay("boffoEat", 0, delegate(AnimatedDisplayObject c) 
						{
							doReaction();
						});
						break;
					}
					case BoffoState.EatActionSwallow:
					{
						this.gameScene.PlaySFX("sfx.boffo.drink");

						AnimationsClip.GotoAndPlay("boffoSwallow", 0, delegate(AnimatedDisplayObject c) 
						{
							doReaction();
						});
						break;
					}
					case BoffoState.EatReactionLikes:
					{
						// The first entry, boffoLikes, has no SFX case and plays silently; the
						// other three each have a sound.
						string reaction = getNextLike();

						switch (reaction)
						{
							case "boffoLove":
							gameScene.PlaySFX("sfx.boffo.licklips");
							break;
							case "boffoBurp":
							gameScene.PlaySFX("sfx.boffo.burp");
							break;
							case "boffoMoar":
							gameScene.PlaySFX("sfx.boffo.moar");
							break;
						}

						// On completion the Eat callback runs once, then the state returns to
						// Idle. The same pattern is repeated for every eat reaction below.
						AnimationsClip.GotoAndPlay(reaction, 0, delegate(AnimatedDisplayObject c) 
						{
							if (eatOnComplete != null)
							{
								eatOnComplete();
								eatOnComplete = null;
							}

							ChangeState(BoffoState.Idle);
						});
						break;
					}
					case BoffoState.EatReactionDisikes:
					{
						// The same rotation is used for dislikes; boffoDislikes has no SFX case.
						string reaction = getNextDislike();

						switch (reaction)
						{
							case "boffoHiccup":
							gameScene.PlaySFX("sfx.boffo.hiccup");
							break;
							case "boffoHate":
							gameScene.PlaySFX("sfx.boffo.tonguewipe");
							break;
							case "boffoFart":
							gameScene.PlaySFX("sfx.boffo.fart");
							break;
						}

						AnimationsClip.GotoAndPlay(reaction, 0, delegate(AnimatedDisplayObject c) 
						{
							if (eatOnComplete != null)
							{
								eatOnComplete();
								eatOnComplete = null;
							}

							ChangeState(BoffoState.Idle);
						});
						break;
					}
					case BoffoState.EatReactionAteFish:
					{
						gameScene.PlaySFX("sfx.boffo.fishbones");

						AnimationsClip.GotoAndPlay("boffoFishBones", 0, delegate(AnimatedDisplayObject c) 
						{
							if (eatOnComplete != null)
							{
								eatOnComplete();
								eatOnComplete = null;
							}

							ChangeState(BoffoState.Idle);
						});
						break;
					}
					case BoffoState.EatReactionAteSpinach:
					{
						gameScene.PlaySFX("sfx.boffo.foodteeth");

						AnimationsClip.GotoAndPlay("boffoFoodTeeth", 0, delegate(AnimatedDisplayObject c) 
						{
							if (eatOnComplete != null)
							{
								eatOnComplete();
								eatOnComplete = null;
							}

							ChangeState(BoffoState.Idle);
						});
						break;
					}
					case BoffoState.EatReactionAteHotFood:
					{
						gameScene.PlaySFX("sfx.boffo.chilli");

						AnimationsClip.GotoAndPlay("boffoEarSmoke", 0, delegate(AnimatedDisplayObject c) 
						{
							if (eatOnComplete != null)
							{
								eatOnComplete();
								eatOnComplete = null;
							}

							ChangeState(BoffoState.Idle);
						});
						break;
					}
					case BoffoState.ZoomOutReaction:
					{
						// An empty label means nothing worth reacting to, and the state goes
						// straight back to Idle.
						string label = getZoomOutReaction();

						if (!String.IsNullOrEmpty(label))
						{
							switch (label)
							{
								case "boffoSneeze":
								{
									gameScene.PlaySFX("sfx.boffo.sneeze");
									break;
								}
								case "boffoStationReturnJuggle":
								{
									gameScene.PlaySFX("sfx.boffo.eggjuggle");
									break;
								}
								case "boffoIdleClap":
								{
									gameScene.PlaySFX("sfx.boffo.claps");
									break;
								}
								case "boffoStationReturnExcited":
								{
									gameScene.PlaySFX("sfx.boffo.excited");
									break;
								}
								case "boffoStationReturnSing":
								{
									// Sing is the only reaction played with an extra 0.8f
									// argument.
									gameScene.PlaySFX("sfx.boffo.sing", 0.8f);
									break;
								}
							}

							AnimationsClip.GotoAndPlay(label, 0, delegate(AnimatedDisplayObject c) 
							{
								ChangeState(BoffoState.Idle);
							});
						}
						else
						{
							ChangeState(BoffoState.Idle);
						}

						break;
					}
				}
			}
		}

		/// <summary>
		/// Coroutine behind the Idle state. Its locals persist across yields and are captured by
		/// the wait lambda, which updates the heat and burn tracking while waiting. The outer loop
		/// builds an idle list and the inner loop plays its entries until a station or heat change
		/// forces a rebuild.
		/// </summary>
		private IEnumerator<IYield> idleSequence()
		{
			Station.StationType stationType = Station.StationType.None;

			CookingStation.HeatSetting heatSetting = CookingStation.HeatSetting.None;

			Food.HeatedState foodHeatedState = Food.HeatedState.None;

			CookingStation.HeatSetting previousHeatSetting = CookingStation.HeatSetting.None;

			Food.HeatedState previousFoodHeatedState = Food.HeatedState.None;

			bool isToolActive = false;

			// With no workspace or active station, stationType stays None and the list is just
			// boffoIdle.
			if (this.gameScene.WorkSpace != null && this.gameScene.WorkSpace.ActiveStation != null)
			{
				stationType = this.gameScene.WorkSpace.ActiveStation.Type;

				isToolActive = this.gameScene.WorkSpace.ActiveStation.ToolModeActive;
			}

			bool playingSpecial = false;

			while (true)
			{
				var idles = getIdlesForStation(stationType, heatSetting, previousHeatSetting, foodHeatedState, previousFoodHeatedState);

				// If the clip is still showing a sleep or cooking label that the new list does not
				// continue, a one-shot transition is put at index 0. playingSpecial marks that
				// entry so it is played once and removed.
				if (AnimationsClip.CurrentLabel == "boffoIdleSleep" || AnimationsClip.CurrentLabel == "boffoIdleSleepLoop")
				{
					playingSpecial = true;

					idles.Insert(0, "boffoIdleSleepWake");
				}
				else if (!idles[0].Contains("Cooking") && AnimationsClip.CurrentLabel.Contains("Cooking"))
				{
					playingSpecial = true;

					idles.Insert(0, "boffoCookingReturnToIdle");
				}

				int count = 0;

				while (true)
				{
					bool complete = false;

					bool heatSettingChanged = false;

					string idle = idles[count];

					// Sounds are started here because the wake, snore and growl labels carry no
					// sound of their own; snore and growl stay silent while a tool is active.
					if (idle == "boffoIdleSleepWake")
					{
						this.audioEngine.ClearSound("sfx.boffo.snore");

						if (!isToolActive)
						{
							this.gameScene.PlaySFX("sfx.boffo.wake");
						}
					}
					else if (idle == "boffoIdleSleepLoop" && !isToolActive)
					{
						this.gameScene.PlaySFX("sfx.boffo.snore");
					}
					else if (idle == "boffoIdleStomachGrowl" && !isToolActive)
					{
						this.gameScene.PlaySFX("sfx.boffo.hungry");
					}

					// The completion callback only raises the flag; the wait below polls it.
					AnimationsClip.GotoAndPlay(idles[count], 0, delegate(AnimatedDisplayObject c) 
					{
						complete = true;
					});

					// This wait is polled until it returns true. On a cooking station it samples
					// the heat each poll, and a change ends the wait early with heatSettingChanged
					// set. Because previousHeatSetting is overwritten on every poll, the old value
					// survives only at the moment of a change. That is what getIdlesForStation
					// needs to pick an outro.
					yield return Coroutine.YieldCondition(new YieldCondition.YieldComplete(delegate()
					{
						if (this.gameScene.WorkSpace != null && this.gameScene.WorkSpace.ActiveStation != null)
						{
							Station.StationType workspaceStationType = this.gameScene.WorkSpace.ActiveStation.Type;

							if (workspaceStationType == Station.StationType.Cooking)
							{
								previousHeatSetting = heatSetting;

								heatSetting = this.gameScene.WorkSpace.CookingStation.CurrentHeatSetting;

								if (heatSetting != previousHeatSetting)
								{
									heatSettingChanged = true;

									return true;
								}
								
								previousFoodHeatedState = foodHeatedState;

								foodHeatedState = this.gameScene.WorkSpace.Food.CurrentHeatedState;

								// Food newly burnt sets the rebuild flag but returns false, so the
								// current animation finishes before the list is rebuilt with the
								// burnt labels.
								if (foodHeatedState == Food.HeatedState.Burnt)
								{
									if (foodHeatedState != previousFoodHeatedState)
									{
										heatSettingChanged = true;

										return false;
									}
								}
							}
						}

						return complete;
					}));

					// After a one-shot entry the list shrinks back to the normal cycle and
					// restarts at 0. Labels containing Loop never advance, so they repeat. Example
					// Dry list [Idle, Growl, Idle, Sleep, SleepLoop]: indices 0,1,2,3,4 are
					// played, then 4 repeats until a rebuild or state change.
					if (playingSpecial)
					{
						playingSpecial = false;

						idles.RemoveAt(0);

						count = 0;
					}
					else if (!idles[count].Contains("Loop"))
					{
						count++;
						count %= idles.Count;
					}

					if (this.gameScene.WorkSpace != null && this.gameScene.WorkSpace.ActiveStation != null)
					{
						isToolActive = this.gameScene.WorkSpace.ActiveStation.ToolModeActive;

						var workspaceStationType = this.gameScene.WorkSpace.ActiveStation.Type;

						// A station change resets all cooking tracking so the new station starts
						// from a clean heat state, then breaks to rebuild the list.
						if (workspaceStationType != stationType)
						{
							stationType = workspaceStationType;

							heatSetting = CookingStation.HeatSetting.None;

							foodHeatedState = Food.HeatedState.None;

							previousHeatSetting = CookingStation.HeatSetting.None;

							previousFoodHeatedState = Food.HeatedState.None;

							break;
						}
						else if (heatSettingChanged && workspaceStationType == Station.StationType.Cooking)
						{
							break;
						}
					}
				}
			}
		}

		private void removeAnimationRoutine()
		{
			if (this.animationRoutine != null)
			{
				this.RemoveCoroutine(this.animationRoutine);

				this.animationRoutine = null;
			}
		}
	
		private void doReaction()
		{
			// The queued value is cleared before ChangeState so a later chew without a new Eat
			// call falls back to Idle.
			BoffoState reactionValue = queuedReaction;

			queuedReaction = BoffoState.None;

			if (reactionValue != BoffoState.None)
			{
				ChangeState(reactionValue);
			}
			else
			{
				ChangeState(BoffoState.Idle);
			}
		}
	
		/// <summary>
		/// Returns the current entry and advances with wraparound. With four likes, successive
		/// calls give indices 0,1,2,3,0.
		/// </summary>
		private string getNextLike()
		{
			string val = likes[likesCount];
			likesCount++;
			likesCount %= likes.Length;
			
			return val;
		}
	
		private string getNextDislike()
		{
			string val = dislikes[dislikesCount];
			dislikesCount++;
			dislikesCount %= dislikes.Length;
			return val;
		}

		/// <summary>
		/// Returns an empty string unless the active station reports something interesting. At
		/// Decorating, recent pepper returns sneeze without advancing the counter. At Wet, juggle
		/// or sing is prepended alternately, making four entries instead of three.
		/// </summary>
		private string getZoomOutReaction()
		{
			string label = String.Empty;

			if (this.gameScene.WorkSpace != null && this.gameScene.WorkSpace.ActiveStation != null &&
				this.gameScene.WorkSpace.ActiveStation.DidSomethingInteresting())
			{
				List<string> reactions = new List<string>(new string[] {
					"boffoIdleClap",
					"boffoStationReturnExcited",
					"boffoStationReturnSing"
				});

				if (this.gameScene.WorkSpace.ActiveStation.Type == Station.StationType.Decorating)
				{
					if (this.gameScene.WorkSpace.DecoratingStation.AddedPepperRecently)
					{
						return "boffoSneeze";
					}
				}
				else if (this.gameScene.WorkSpace.ActiveStation.Type == Station.StationType.Wet)
				{
					if (!this.alternateJuggle)
					{
						reactions.Insert(0, "boffoStationReturnJuggle");
					}
					else
					{
						reactions.Insert(0, "boffoStationReturnSing");
					}

					this.alternateJuggle = !this.alternateJuggle;
				}

				// The counter is reduced before indexing because the list length varies between 3
				// and 4. For example, 3 left over from a Wet list becomes 0 on a three-entry list.
				this.zoomOutReactionCount %= reactions.Count;

				label = reactions[this.zoomOutReactionCount];

				this.zoomOutReactionCount++;
				this.zoomOutReactionCount %= reactions.Count;
			}

			return label;
		}

		private void currentStationChanged()
		{
			this.zoomOutReactionCount = 0;
		}

		public enum BoffoHitResult
		{
			None,
			HitWithMouthClosed,
			HitWithMouthOpen,
		}

		/// <summary>
		/// Hits count only inside the view's bounds and above local Y 140. The mouth counts as open
		/// in Idle, MouthOpen and FeedMe; every other state reports it closed.
		/// </summary>
		public BoffoHitResult HitTestBoffo(PointF globalPosition)
		{
			var boffoBounds = View.GetBounds(null);

			var localPosition = View.GlobalToLocal(globalPosition);

			if (boffoBounds.Contains(localPosition) && localPosition.Y < 140)
			{
				if (State == BoffoState.Idle || State == BoffoState.MouthOpen || State == BoffoState.FeedMe)
				{
					return BoffoHitResult.HitWithMouthOpen;
				}

				return BoffoHitResult.HitWithMouthClosed;
			}

			return BoffoHitResult.None;
		}

		public void AddItemOfInterest(DisplayObject item)
		{
			// Duplicates are ignored, and refreshInterest runs only when the list actually
			// changes.
			if (!this.itemsOfInterest.Contains(item))
			{
				this.itemsOfInterest.Add(item);

				refreshInterest();
			}
		}

		public void RemoveItemOfInterest(DisplayObject item)
		{
			// Refreshes even if the item was not in the list.
			this.itemsOfInterest.Remove(item);

			refreshInterest();
		}

		/// <summary>
		/// Opens the mouth only from Idle or MouthClosing and closes it only from MouthOpen or
		/// None. Eating and reaction states are left alone; they end in Idle, which calls this
		/// again.
		/// </summary>
		private void refreshInterest()
		{
			if (itemsOfInterest.Count > 0)
			{
				if (State == BoffoState.Idle || State == BoffoState.MouthClosing)
				{
					ChangeState(BoffoState.MouthOpen);
				}
			}
			else
			{
				if (State == BoffoState.MouthOpen || State == BoffoState.None)
				{
					ChangeState(BoffoState.MouthClosing);
				}
			}
		}

		public override void Update()
		{
			base.Update();

			// Calculate Zoom
			
			var zoom = 0f;

			if (this.gameScene.WorkSpace != null && this.gameScene.WorkSpace.ActiveStation != null)
			{
				zoom = this.gameScene.WorkSpace.ActiveStation.Zoom;

				var type = this.gameScene.WorkSpace.ActiveStation.Type;

				if (type != currentStationType)
				{
					currentStationType = type;

					currentStationChanged();
				}
			}

			// The clip moves from defaultPosition toward an offset of (0, -110) in proportion to
			// zoom, and its scale goes from 0.5 to 1. Example: zoom 0.5 gives position default +
			// (0, -55) and scale 0.75; with no station, zoom 0 leaves it at default with scale
			// 0.5.
			PointF adjustedPosition = new PointF(0, -110f);

			var diffNew = MilliMath.Add(this.defaultPosition, adjustedPosition);

			this.AnimationsClip.Position = MilliMath.Add(this.defaultPosition, MilliMath.Multiply(MilliMath.Subtract(diffNew, this.defaultPosition), zoom));

			this.AnimationsClip.Scale = 0.5f + (0.5f * zoom);
		}

		public PointF GetMouthOffset()
		{
			return new PointF(-16f, -267f);
		}

		/// <summary>
		/// Builds the idle cycle for a station, starting from a single boffoIdle. On Cooking with a
		/// heat setting other than None, the list is replaced by an optional outro for the previous
		/// heat followed by an intro and loop for the current one. For example, Heat3 to Off gives
		/// [HotOutro, OffIntro, OffLoop]. Building the list can also play the shake-soot sound and
		/// start smoke as side effects.
		/// </summary>
		private List<string> getIdlesForStation(Station.StationType type, CookingStation.HeatSetting heatSetting, CookingStation.HeatSetting previousHeatSetting, Food.HeatedState foodHeatState, Food.HeatedState previousFoodHeatState)
		{
			var idles = new List<string>() {
				"boffoIdle"
			};

			switch (type)
			{
				case Station.StationType.Dry:
				case Station.StationType.Wet:
				{
					idles.Add("boffoIdleStomachGrowl");
					idles.Add("boffoIdle");
					idles.Add("boffoIdleSleep");
					idles.Add("boffoIdleSleepLoop");

					break;
				}
				case Station.StationType.Cooking:
				{
					if (heatSetting != CookingStation.HeatSetting.None)
					{
						List<string> cookingIdles = new List<string>();

						if (previousHeatSetting != heatSetting)
						{
							Console.WriteLine("** previousHeatSetting: {0}", previousHeatSetting);

							if (previousHeatSetting == CookingStation.HeatSetting.None)
							{
								cookingIdles.Add("boffoCookingFromIdle");
							}
							else
							{
								if (foodHeatState == Food.HeatedState.Burnt)
								{
									if (heatSetting == CookingStation.HeatSetting.Off)
									{
										cookingIdles.Add("boffoCookingBurntOutro");
										this.gameScene.PlaySFX("sfx.boffo.shakesoot");
									}
									else if (previousHeatSetting == CookingStation.HeatSetting.Off)
									{
										cookingIdles.Add("boffoCookingBurntIntro");
									}
								}
								else if (previousHeatSetting == CookingStation.HeatSetting.Off)
								{
									cookingIdles.Add("boffoCookingOffOutro");
								}
								else if (previousHeatSetting == CookingStation.HeatSetting.Heat1 || previousHeatSetting == CookingStation.HeatSetting.Heat2)
								{
									cookingIdles.Add("boffoCookingWarmOutro");
								}
								else if (previousHeatSetting == CookingStation.HeatSetting.Heat3)
								{
									cookingIdles.Add("boffoCookingHotOutro");
								}
								else if (previousHeatSetting == CookingStation.HeatSetting.Heat4 || previousHeatSetting == CookingStation.HeatSetting.Heat5)
								{
									cookingIdles.Add("boffoCookingBurningOutro");
								}
							}
						}

						if (foodHeatState == Food.HeatedState.Burnt)
						{
							if (heatSetting == CookingStation.HeatSetting.Off)
							{
								cookingIdles.AddRange(new string[] {
									"boffoCookingOffIntro", 
									"boffoCookingOffLoop"
								});
							}
							else if (AnimationsClip.CurrentLabel.Contains("Burnt"))
							{
								cookingIdles.Add("boffoCookingBurntLoop");
							}
							else
							{
								// Any outro added above is dropped so the burnt intro plays
								// immediately, and smoke starts at the same moment.
								cookingIdles.Clear();

								this.gameScene.WorkSpace.CookingStation.StartSmoke();
								cookingIdles.AddRange(new string[] {
									"boffoCookingBurntIntro", 
									"boffoCookingBurntLoop"
								});
							}
						}
						else
						{
							if (heatSetting == CookingStation.HeatSetting.Off)
							{
								cookingIdles.AddRange(new string[] {
									"boffoCookingOffIntro", 
									"boffoCookingOffLoop"
								});
							}
							else if (heatSetting == CookingStation.HeatSetting.Heat1 || heatSetting == CookingStation.HeatSetting.Heat2)
							{
								cookingIdles.AddRange(new string[] {
									"boffoCookingWarmIntro", 
									"boffoCookingWarmLoop"
								});
							}
							else if (heatSetting == CookingStation.HeatSetting.Heat3)
							{
								cookingIdles.AddRange(new string[] {
									"boffoCookingHotIntro", 
									"boffoCookingHotLoop"
								});
							}
							else if (heatSetting == CookingStation.HeatSetting.Heat4 || heatSetting == CookingStation.HeatSetting.Heat5)
							{
								if (foodHeatState == Food.HeatedState.Burnt)
								{
									cookingIdles.AddRange(new string[] {
										"boffoCookingBurntIntro", 
										"boffoCookingBurntLoop"
									});
								}
								else
								{
									cookingIdles.AddRange(new string[] {
										"boffoCookingBurningIntro", 
										"boffoCookingBurningLoop"
									});
								}
							}
						}

						idles = cookingIdles;
					}

					break;
				}
				case Station.StationType.Decorating:
				{
					idles.Add("boffoIdleClap");
					idles.Add("boffoIdle");
					idles.Add("boffoIdle");

					break;
				}
				case Station.StationType.Eating:
				{
					idles.Add("boffoIdleFeedMe");
					idles.Add("boffoIdle");
					idles.Add("boffoIdleStomachGrowl");
					idles.Add("boffoIdle");
					idles.Add("boffoIdleFeedMe");

					break;
				}
			}

			return idles;
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		public enum BoffoState
		{
			/// <summary>
			/// None is a transit state used to force a restart in ForceWakeUpIfAsleep and to mean
			/// no queued reaction.
			/// </summary>
			None,
			OffStage,
			Intro,
			Idle,
			FeedMe,
			MouthOpen,
			MouthClosing,
			EatActionChewing,
			EatActionSwallow,
			EatReactionLikes,
			EatReactionDisikes,
			EatReactionAteFish,
			EatReactionAteSpinach,
			EatReactionAteHotFood,
			ZoomOutReaction,
			BurntFoodRecovery
		}
	}
}
