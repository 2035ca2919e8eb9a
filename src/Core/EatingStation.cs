using System;
using System.Collections.Generic;
using System.Drawing;
using Millipede.Core;
using TK421;
using TK421.Drawing;

namespace App1.Core {

    /// <summary>
    /// Station where the finished food sits on a plate and can be dragged up to Boffo to be eaten.
    /// </summary>
    public class EatingStation : Station {

        public enum FoodDragState { None, Stationary, Dragging, Transitioning, ExternallyControlled }

        DisplayObject     decorationPlate;
        PointF            decorationPlateInitPos;
        TouchArea         stationTouchArea;   

        FoodDragState     foodDragState;
        PointF            dragStartTouch;
        PointF            dragStartFood;
        Tween             foodTween;

        /// <summary>
        /// Set while Boffo eats. It keeps isMainViewEnabled false until 200 frames after his
        /// reaction ends.
        /// </summary>
        bool blocked;

        Tween             plateTween;
        Coroutine         arrived;

        float             plateLift;

        bool mainViewEnabled;

        public EatingStation (DisplayObject clip, GameScene gameScene) :
            base(Station.StationType.Eating, clip, gameScene) {
            
            decorationPlate = clip["decorationPlate"];
            decorationPlateInitPos = decorationPlate.Position;
            stationTouchArea = AddTouchArea(decorationPlate);
            stationTouchArea.OnTouchDown += onStationTouchDown;
            stationTouchArea.OnTouchMove += onStationTouchMove;
            stationTouchArea.OnTouchUp += onStationTouchUp;
            stationTouchArea.OnTouchCancel += onStationTouchCancel;

            changeFoodDragState(FoodDragState.Stationary);

            // Make invisible in case of a weird transition to this station mode at the start.
            // Menu and tutorial stations will ensure that it's visible in those respective modes.
            Zoom = 0;

            refreshButtons();
        }

        /// Is called externally when this station is transitioning in to make it ready.
        public override void ActivateStation () {
            base.ActivateStation();
            plateLift = 0;
        }

        /// Is called externally when this station is finished transitioning out and is no longer needed.
        public override void DeactivateStation () {
            base.DeactivateStation();
            removeArrivedRoutine();
            removePlateTween();
            // The plate tween may have been cancelled mid-bounce, so the plate is put back at rest
            // here.
            decorationPlate.Y = decorationPlateInitPos.Y;
            if (foodDragState != FoodDragState.Stationary) {
                changeFoodDragState(FoodDragState.Stationary);
            }
        }

        /// Called when the dropped food item has landed on this station.
        public override void FoodLanded () {
            base.FoodLanded();

            // Only one arrival sequence runs at a time. Landing again restarts it.
            removeArrivedRoutine();
            if (gameScene.WorkSpace.Food.IsEdible) {
                arrived = AddCoroutine(arrivedRoutine());
            }
        }

        void removeArrivedRoutine () {
            if (arrived != null) {
                RemoveCoroutine(arrived, force: true);
                arrived = null;
            }
        }

        IEnumerator<IYield> arrivedRoutine () {

            // ExternallyControlled stops touch moves from starting a drag, because a drag starts
            // only from Stationary or Transitioning.
            changeFoodDragState(FoodDragState.ExternallyControlled);

            yield return Coroutine.YieldForSeconds(0.2f);
            bouncePlate();
            yield return Coroutine.YieldForSeconds(0.5f);

            gameScene.Boffo.ChangeState(Boffo.BoffoState.FeedMe);

            removeArrivedRoutine();
        }

        void bouncePlate () {
            removePlateTween();
            plateTween = 
                Tween(this, new { PlateLift = 1f }, EasingFuncs.SinEaseOut(30), onComplete: () => {
                    plateTween = 
                        Tween(this, new { PlateLift = 0f }, EasingFuncs.BounceEaseOut(20), onComplete: () => {
                            changeFoodDragState(FoodDragState.Stationary);
                            removePlateTween();
                        });
                });
        }

        /// <summary>
        /// The tweens drive this property by name. A value of 1 lifts the food 50 and the plate 60,
        /// and 0 puts both back. The food's Y is set absolutely, not offset.
        /// </summary>
        public float PlateLift {
            get {
                return plateLift;
            }
            set {
                plateLift = value;
                gameScene.WorkSpace.Food.View.Y = -50 * value;
                decorationPlate.Y = decorationPlateInitPos.Y + -60 * value;
            }
        }

        void removePlateTween () {
            if (plateTween != null) {
                TweenManager.CancelTween(plateTween);
                plateTween = null;
            }
        }

        void refreshButtons () {
            // While the main view is on, touches on the plate take priority over scrolling, so
            // dragging food does not scroll the scene.
            if (mainViewEnabled) {
                if (gameScene.ScrollBehaviour != null) {
                    gameScene.ScrollBehaviour.TouchArea.GivePrecedenceToTouchArea(stationTouchArea);
                }
            } else {
                if (gameScene.ScrollBehaviour != null) {
                    gameScene.ScrollBehaviour.TouchArea.RemovePrecedence(stationTouchArea);
                }
            }
        }

        void changeFoodDragState (FoodDragState foodDragState) {
            // Repeated requests for the current state are ignored, so a running tween is not
            // restarted.
            if (this.foodDragState != foodDragState) {
                // Cancelling first keeps a return tween's onComplete from snapping the food back
                // after a new drag has begun.
                removeFoodTween();
                this.foodDragState = foodDragState;
                switch (foodDragState) {
                    case FoodDragState.Stationary: {
                        if (gameScene.WorkSpace != null) {
                            gameScene.WorkSpace.Food.View.Position = PointF.Empty;
                        }
                        break;
                    }
                    case FoodDragState.Dragging: {
                        break;
                    }
                    case FoodDragState.Transitioning: {
                        // The food view eases back to its origin before it becomes Stationary
                        // again.
                        foodTween = 
                            Tween(gameScene.WorkSpace.Food.View, new { X = 0f, Y = 0f }, EasingFuncs.SinEaseIn(25), onComplete:
                                () => {
                                    changeFoodDragState(FoodDragState.Stationary);
                                });
                        break;
                    }
                }
            }
        }

        void removeFoodTween () {
            if (foodTween != null) {
                TweenManager.CancelTween(foodTween);
                foodTween = null;
            }
        }

        void onStationTouchDown (TouchArea touchArea) {
            if (!touchArea.TouchPosition.HasValue) return;
        }

        void onStationTouchMove (TouchArea touchArea) {
            if (!touchArea.TouchPosition.HasValue) return;

            if (mainViewEnabled) {
                
                // If pressing/entering bounds of dragging food item, go into state of being dragged
                if (foodDragState == FoodDragState.Stationary || foodDragState == FoodDragState.Transitioning) {
                    if (gameScene.WorkSpace.Food.IsEdible) {
                        dragStartTouch = touchArea.TouchPosition.Value;
                        dragStartFood = gameScene.WorkSpace.Food.View.Position;
                        if (MilliMath.ExpandFromCenter(gameScene.WorkSpace.Food.View.GetBounds(decorationPlate), 10).Contains(dragStartTouch)) {
                            changeFoodDragState(FoodDragState.Dragging);
                        }
                    }
                }

                // Go through dragging logic then if dragging the food item
                // Move dragged food item by touch position as well as resist the drag slightly
                // Tell boffo about the item being dragged so he can be interested in it when being dragged near his face
                if (foodDragState == FoodDragState.Dragging) {
                    // Example: a finger move of 40 to the right moves the food 20.
                    PointF extraDrag = MilliMath.Multiply(MilliMath.Subtract(touchArea.TouchPosition.Value, dragStartTouch), 0.5f);
                    gameScene.WorkSpace.Food.View.Position = MilliMath.Add(dragStartFood, extraDrag);

                    PointF globalToScene = gameScene.View.GlobalToLocal(decorationPlate.LocalToGlobal(touchArea.TouchPosition.Value));
                    if (globalToScene.Y < WorkSpace.BenchStartsAtY) {
                        gameScene.Boffo.AddItemOfInterest(gameScene.WorkSpace.Food.View);
                    } else {
                        gameScene.Boffo.RemoveItemOfInterest(gameScene.WorkSpace.Food.View);
                    }
                }
            }
        }

        void onStationTouchUp (TouchArea touchArea) {

            // If was dragging food when it stopped,
            // put food back to start position and test the positioning of the item
            if (foodDragState == FoodDragState.Dragging) {

                // If scene y position of up item pos (in decoration plate space) < 140
                // Then do hit test for eating
                //    if touch was not near Boffo in an open mouth state, continue on
                //    if touch was near Boffo in open mouth state, Boffo eats the item
                //        spawn new food in the workspace
                //        start Boffo eating
                //            Boffo chews, then reacts based on factors such as the heat of the item,
                //            the percentage cooked of the item or whether it contains a whole fish
                //        Set gameScene.ScrollDisabled = true by default before blocked to stop user from breaking out of sequence by scrolling
                //        After the reaction is done, move view back to the start

                PointF globalToScene = gameScene.View.GlobalToLocal(decorationPlate.LocalToGlobal(touchArea.TouchPosition.Value));
                if (globalToScene.Y < WorkSpace.BenchStartsAtY && gameScene.Boffo.HitTestBoffo(decorationPlate.LocalToGlobal(touchArea.TouchPosition.Value)) == Boffo.BoffoHitResult.HitWithMouthOpen) {
                    blocked = true;

                    // Food
                    Food.HeatedState heatState = gameScene.WorkSpace.Food.CurrentHeatedState;
                    float percentCooked = gameScene.WorkSpace.Food.AverageCookedPercent;
                    bool containsWholeFish = gameScene.WorkSpace.Food.ContainsWholeFish;

                    // Remove boffo interest now that we're done with the item
                    gameScene.Boffo.RemoveItemOfInterest(gameScene.WorkSpace.Food.View);
                    
                    gameScene.WorkSpace.SpawnNewFood();
                    changeFoodDragState(FoodDragState.Stationary);

                    // Reaction
                    Boffo.BoffoState reaction = MilliMath.RandomInt(2) == 0 ? Boffo.BoffoState.EatReactionLikes : Boffo.BoffoState.EatReactionAteSpinach;
                    if (heatState >= Food.HeatedState.Hot1) {
                        reaction = Boffo.BoffoState.EatReactionAteHotFood;
                    } else if (percentCooked > 0.85f) {
                        reaction = Boffo.BoffoState.EatReactionDisikes;
                    } else if (containsWholeFish) {
                        reaction = Boffo.BoffoState.EatReactionAteFish;
                    }

                    gameScene.ScrollDisabled = true;
                    gameScene.Boffo.Eat(
                        Boffo.BoffoState.EatActionChewing,
                        reaction,
                        onComplete:
                        () => {
                            // Blocking stays on for 200 frames past the reaction while the view
                            // scrolls back to the start over 200.
                            Dispatch.InFrames(200, () => {
                                blocked = false;
                            });
                            gameScene.AutoScrollToStart(200);
                        });

                } else if (gameScene.Boffo.HitTestBoffo(decorationPlate.LocalToGlobal(touchArea.TouchPosition.Value)) == Boffo.BoffoHitResult.HitWithMouthClosed) {

                    // Tell food to go into transitory state back to stationary position
                    changeFoodDragState(FoodDragState.Transitioning);

                } else {
                    // Otherwise food was in up state too high over plate so tell food to go into transitory state back to stationary position
                    changeFoodDragState(FoodDragState.Transitioning);
                }

                // Clear up attention for current food item
                if (gameScene.WorkSpace.Food != null) {
                    // This runs after SpawnNewFood may have replaced the food, hence the null
                    // check.
                    gameScene.Boffo.RemoveItemOfInterest(gameScene.WorkSpace.Food.View);
                }
            }
        }

        void onStationTouchCancel (TouchArea touchArea) {
            // A cancelled touch is resolved exactly like a lift, so a drag never stays stuck.
            onStationTouchUp(touchArea);
        }

        bool isMainViewEnabled () {
            return Activated && Mode == ToolMode.None && !blocked;
        }

        public override void Update () {
            base.Update();

            // Button positions are not controlled by the stage. We must enable/disable them manually for some stations.
            bool mainViewCheck = isMainViewEnabled();
            if (mainViewEnabled != mainViewCheck) {
                mainViewEnabled = mainViewCheck;
                refreshButtons();
            }
        }
    }
}
