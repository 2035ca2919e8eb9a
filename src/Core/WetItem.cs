/*
 * Represents a tray ingredient whose kind is parsed from its clip name, which can be cloned into a
 * fresh clip built from the library template and which maps each kind to Boffo's eating action and
 * reaction. TouchOn enlarges the clip to a fixed scale after saving the current one, and TouchOff
 * tweens back to that saved scale.
 */
using Millipede.Core;
using System;
using TK421;

namespace App1.Core {
    public class WetItem : TrayItem {
        public enum WetItemType { None, Milk, Egg, Water, Butter, Flour }
        public WetItemType Type { get; private set; }

        public WetItem (DisplayObject itemClip, DisplayObject dragParent) :
                base(itemClip, dragParent, 26, 6.5f) {
            
            // First strip the "Item" portion of the name as clip names are "ItemIngredient" instead of "Ingredient" just for organization's sake.
            string typeString = itemClip.Name.Substring(4);
            // A clip named "ItemEgg" parses to WetItemType.Egg; a name with no matching member
            // makes Enum.Parse throw.
            Type = (WetItemType)Enum.Parse(typeof(WetItemType), typeString);
        }

        public WetItem Clone () {
            // For Type Egg the template is "ItemEgg"; only name, scale and rotation are copied,
            // and the constructor reparses the copied name so the clone's Type matches.
            DisplayObject clipClone = graphicsEngine.LibraryManager.LoadFromTemplate("Item" + Type);
            clipClone.Name = ItemClip.Name;
            clipClone.Scale = ItemClip.Scale;
            clipClone.Rotation = ItemClip.Rotation;
            return new WetItem(clipClone, DragParent);
        }

        /// <summary>
        /// Flour is chewed, the other four kinds swallowed, and None or undefined values fall back
        /// to chewing.
        /// </summary>
        public static Boffo.BoffoState BoffoEatingAction (WetItemType type) {
            switch (type) {
                case WetItemType.Milk:
                case WetItemType.Egg:
                case WetItemType.Water:
                case WetItemType.Butter:
                {
                        return Boffo.BoffoState.EatActionSwallow;
                    }
                case WetItemType.Flour:
                {
                        return Boffo.BoffoState.EatActionChewing;
                    }
            }
            return Boffo.BoffoState.EatActionChewing;
        }

        /// <summary>
        /// Milk and Water get the like state, Egg, Butter and Flour the dislike state, and None or
        /// undefined values the like default.
        /// </summary>
        public static Boffo.BoffoState BoffoEatingReaction (WetItemType type) {
            switch (type) {
                case WetItemType.Milk:
                case WetItemType.Water:
                {
                        return Boffo.BoffoState.EatReactionLikes;
                    }
                case WetItemType.Egg:
                case WetItemType.Butter:
                case WetItemType.Flour:
                {
                        return Boffo.BoffoState.EatReactionDisikes;
                    }
            }
            return Boffo.BoffoState.EatReactionLikes;
        }

        public override void  Dispose () {
            base.Dispose();
        }

        public override void  TouchOn () {
            // Finishing the running tween and resetting to PreviousScale keeps an enlarged
            // mid-tween scale from being saved as the resting scale.
            if (ScaleTween != null) {
                ScaleTween.Complete();
                TweenManager.CancelTween(ScaleTween);
                ScaleTween = null;
                ItemClip.Scale = PreviousScale;
            }
            PreviousScale = ItemClip.Scale;
            // The 1.25 target is absolute, not a multiple of the saved scale.
            ScaleTween = 
                Tween(ItemClip,
                    new{ 
                         Scale = 1.25f
                        }, EasingFuncs.SinEaseInOut(10));
            Console.WriteLine("TOUCH ON : State == " + State);
        }

        public override void  TouchOff () {
            base.TouchOff();
            // Finished without a reset, so the return tween runs from the current scale to the one
            // TouchOn saved.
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
            Console.WriteLine("TOUCH OFF : State == " + State);
        }
    }
}
