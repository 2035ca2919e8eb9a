/*
 * Represents a tray ingredient whose kind is parsed from its clip's name, and maps each kind to
 * the chewing or swallowing action and the reaction state Boffo plays when eating it. TouchOn
 * tweens the clip to a fixed enlarged scale and saves the prior scale, which TouchOff then tweens
 * back to.
 */
using Millipede.Core;
using TK421;
using System;

namespace App1.Core {
    public class DryItem : TrayItem {
        /// <summary>
        /// None is a member too, so a clip named "ItemNone" parses to it, and both eating maps send
        /// it to their defaults.
        /// </summary>
        public enum DryItemType { None, Broccoli, Tomato, Carrot, Cheese, Salami, Onion, Spinach, Chocolate, Fish, Chilli, Noodles }
        public DryItemType Type { get; private set; }

        public DryItem (DisplayObject itemClip, DisplayObject dragParent) :
                base(itemClip, dragParent, 26, 6.5f) {
            RespawnScaleFrom = 0.25f;

            // First strip the "Item" portion of the name as clip names are "ItemIngredient" instead of "Ingredient" just for organization's sake.
            string typeString = itemClip.Name.Substring(4);
            // A clip named "ItemCarrot" gives "Carrot" and so DryItemType.Carrot; Enum.Parse is
            // case-sensitive and throws if the rest is not a member name, and Substring throws on
            // names shorter than four characters.
            Type = (DryItemType)Enum.Parse(typeof(DryItemType), typeString);
        }

        /// <summary>
        /// Chilli is the only kind swallowed; every other member, and any undefined cast value,
        /// falls back to chewing.
        /// </summary>
        public static Boffo.BoffoState BoffoEatingAction (DryItemType type) {
            switch (type) {
                case DryItemType.Broccoli:
                case DryItemType.Tomato:
                case DryItemType.Carrot:
                case DryItemType.Cheese:
                case DryItemType.Salami:
                case DryItemType.Onion:
                case DryItemType.Spinach:
                case DryItemType.Chocolate:
                case DryItemType.Fish:
                case DryItemType.Noodles: {
                        return Boffo.BoffoState.EatActionChewing;
                    }
                case DryItemType.Chilli:
                {
                        return Boffo.BoffoState.EatActionSwallow;
                    }
            }
            return Boffo.BoffoState.EatActionChewing;
        }

        /// <summary>
        /// Spinach, Fish and Chilli get their own reactions, Broccoli, Carrot and Onion the dislike
        /// state, and everything else, None included, the like state.
        /// </summary>
        public static Boffo.BoffoState BoffoEatingReaction (DryItemType type) {
            switch (type) {
                case DryItemType.Tomato:
                case DryItemType.Cheese:
                case DryItemType.Salami:
                case DryItemType.Chocolate:
                case DryItemType.Noodles:
                {
                        return Boffo.BoffoState.EatReactionLikes;
                    }
                case DryItemType.Broccoli:
                case DryItemType.Carrot:
                case DryItemType.Onion:
                {
                        return Boffo.BoffoState.EatReactionDisikes;
                    }
                case DryItemType.Spinach:
                {
                        return Boffo.BoffoState.EatReactionAteSpinach;
                    }
                case DryItemType.Fish:
                {
                        return Boffo.BoffoState.EatReactionAteFish;
                    }
                case DryItemType.Chilli:
                {
                        return Boffo.BoffoState.EatReactionAteHotFood;
                    }
            }
            return Boffo.BoffoState.EatReactionLikes;
        }

        public override void  Dispose () {
            base.Dispose();
        }

        public override void  TouchOn () {
            // Completing and cancelling a running tween, then resetting to PreviousScale, stops an
            // enlarged mid-tween scale from being saved as the resting scale on a repeated touch.
            if (ScaleTween != null) {
                ScaleTween.Complete();
                TweenManager.CancelTween(ScaleTween);
                ScaleTween = null;
                ItemClip.Scale = PreviousScale;
            }
            PreviousScale = ItemClip.Scale;
            // The 0.625 target is absolute, not relative to the saved scale.
            ScaleTween = 
                Tween(ItemClip,
                    new{ 
                            Scale = 0.625f
                        }, EasingFuncs.SinEaseInOut(10));
            System.Console.WriteLine("TOUCH ON : State == " + State);
        }

        public override void  TouchOff () {
            base.TouchOff();
            // The running tween is finished without a reset, so the return tween starts from the
            // current scale and ends at the one TouchOn saved.
            if (ScaleTween != null) {
                ScaleTween.Complete();
                TweenManager.CancelTween(ScaleTween);
                ScaleTween = null;
            }
            ScaleTween = 
                Tween(ItemClip,
                    new{ 
                            Scale = PreviousScale
                        }, EasingFuncs.SinEaseInOut(10));
            System.Console.WriteLine("TOUCH OFF : State == " + State);
        }
    }
}
