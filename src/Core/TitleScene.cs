/*
 * Builds the title menu from the TitleClip template: a title that drops and fades in, a fridge, an
 * idle looping character, and play and parents buttons. A hidden parents-info panel is scrolled
 * vertically by a ScrollBehaviour that moves the panel's Y. ShowParentsInfo and HideParentsInfo
 * switch between menu and panel by flipping visibility and button Enabled flags in opposite
 * directions. The back button's Enabled flag marks which mode is active, and CanGoBack reports it.
 * Play replaces the scene with GameScene.
 */
using System;
using System.Drawing;
using System.Linq;
using Millipede.Core;
using TK421;

namespace App1.Core
{
    public class TitleScene : CookingAppNode
    {
        AnimatedDisplayObject character;
        DisplayObject labelTitle;
        DisplayObject fridge;

        Button buttonParents;
        Button buttonPlay;
        Button buttonBack;

        DisplayObject parentsContent;
        ScrollBehaviour parentsContentScrollBehaviour;
        
        public TitleScene()
        {
        }
        
        public override void Prepare()
        {
            base.Prepare();
            View.X = (graphicsEngine.Screen.LogicalSize.Width - 480) * 0.5f;
            View.Y = (graphicsEngine.Screen.LogicalSize.Height - 320) * 0.5f;
            RequireLibrary("title", string.Empty, true);
            RequireLibrary("char_boffo", string.Empty, true);
            RequireAudio("music_loop_title", "music", AudioPlayMode.Single, 1);
        }
        
        public override void Begin()
        {
            base.Begin();
            audioEngine.Clear();
            audioEngine.Play("music_loop_title", 0.5f, 0, false);
            
            DisplayObject title = graphicsEngine.LibraryManager.LoadFromTemplate("TitleClip");
            View.AddChild(title);
            
            labelTitle = title["titleClip"];
            // Saves the resting Y, moves the label up 30 and makes it transparent, then tweens it
            // back. For example, a resting Y of 40 starts at 10 and eases back to 40.
            var advDown = labelTitle.Y;
            labelTitle.Y -= 30;
            labelTitle.Alpha = 0;
            Tween(labelTitle, new {Y = advDown, alpha = 1f}, EasingFuncs.BackEaseOut(30));
            
            fridge = title["titleFridgeClip"];

            parentsContent = title["parentsContent"];
            parentsContent.Visible = false;
            var parentsContentSize = parentsContent.GetBounds().Size;
            // The content's original Y is kept so scrolling offsets from it rather than from zero.
            var contentYOffset = parentsContent.Y;
            
            var parentsViewBounds = new RectangleF(0, 0, graphicsEngine.Screen.LogicalSize.Width, graphicsEngine.Screen.LogicalSize.Height);
            // Scrolling is handled on the view's parent across the full logical screen. The
            // scrollable height is the view's height plus twice the content offset; with a view
            // height of 320 and an offset of 20, that is 360.
            parentsContentScrollBehaviour = new ScrollBehaviour(View.Parent, parentsViewBounds);
            parentsContentScrollBehaviour.SetExtent(new SizeF(graphicsEngine.Screen.LogicalSize.Width, View.GetBounds().Height + contentYOffset * 2), graphicsEngine.Screen.LogicalSize);
            parentsContentScrollBehaviour.FlingLerp = 0.1f;
            parentsContentScrollBehaviour.FlingDistance = 120;
            parentsContentScrollBehaviour.StretchScalar = 0.15f;
            parentsContentScrollBehaviour.OnScroll += behaviour =>
            {
                // Maps the scroll position onto the panel. A scroll Y of -50 with an offset of 20
                // places the panel at -30.
                parentsContent.Y = behaviour.Scroll.Y + contentYOffset;
            };
            Add(parentsContentScrollBehaviour);
            
            var bkg = title["titleBackgroundClip"];
            // The background is enlarged tenfold and centred on the physical screen size, not the
            // logical one.
            bkg.Scale *= 10;
            bkg.Position = new PointF(
                graphicsEngine.Screen.Width / 2, 
                graphicsEngine.Screen.Height / 2);

            buttonParents = AddButton(title["parentsButtonClip"], b => {
                Logger.Verbose("title", "parents button clicked");
                ShowParentsInfo();
            });
            
            buttonPlay = AddButton(title["playButtonClip"], b => {
                Logger.Verbose("title", "play button clicked");
                App.CurrentScene = new GameScene();
            });
            
            buttonBack = AddButton(title["buttonBack"], HideParentsInfo);
            // Subtracting the view's centring offset pins the back button to its template position
            // relative to the screen corner instead of the centred view.
            title["buttonBack"].X -= View.X;
            title["buttonBack"].Y -= View.Y;
            // The back button starts out disabled and hidden, so CanGoBack is false until the
            // parents panel opens.
            buttonBack.Enabled = false;
            buttonBack.DisplayObject.Visible = false;
            
            var sprite = title["boffoTitleSpawnPoint"];

            var boffoScene = graphicsEngine.LibraryManager.LoadFromTemplate("BoffoScene");
            
            character = boffoScene["boffo"] as AnimatedDisplayObject;
            // The character comes from a separate template but is added directly to this view at
            // the spawn marker's position.
            View.Add(character);
            character.Position = sprite.Position;

            loopAnimation();
        }
        
        /// <summary>
        /// Plays the idle clip, then the scratch clip, and each completion callback starts the next
        /// clip, so the two alternate indefinitely.
        /// </summary>
        void loopAnimation() {
            character.GotoAndPlay("boffoIdle", 0, clip1 => {
                character.GotoAndPlay("boffoIdleScratch", 0, clip2 => {
                    loopAnimation(); 
                });
            });
        }
        
        void ShowParentsInfo()
        {
            labelTitle.Visible = false;
            character.Visible = false;
            fridge.Visible = false;

            buttonPlay.Enabled = false;
            buttonPlay.DisplayObject.Visible = false;
            buttonParents.Enabled = false;
            buttonParents.DisplayObject.Visible = false;
            buttonBack.Enabled = true;
            buttonBack.DisplayObject.Visible = true;
            
            parentsContent.Visible = true;
            
            parentsContentScrollBehaviour.Enabled = true;
            // Scroll is reset on every opening, so the panel always starts from the origin rather
            // than where it was left.
            parentsContentScrollBehaviour.Scroll = PointF.Empty;
        }
        
        void HideParentsInfo()
        {
            labelTitle.Visible = true;
            character.Visible = true;
            fridge.Visible = true;
            
            buttonPlay.Enabled = true;
            buttonPlay.DisplayObject.Visible = true;
            buttonParents.Enabled = true;
            buttonParents.DisplayObject.Visible = true;
            buttonBack.Enabled = false;
            buttonBack.DisplayObject.Visible = false;
            
            parentsContent.Visible = false;
            
            // Scrolling is disabled but the scroll position is not reset here; ShowParentsInfo
            // does that on the next opening.
            parentsContentScrollBehaviour.Enabled = false;
        }
        
        public override bool CanGoBack()
        {
            return buttonBack.Enabled;
        }
        
        /// <summary>
        /// Public entry point that leaves the parents panel and restores the menu.
        /// </summary>
        public void Back()
        {
            HideParentsInfo();
        }
        
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
