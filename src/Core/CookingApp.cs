using Millipede.Core;

namespace App1.Core
{
    /// <summary>
    /// The game's start: shows the intro, and changes scenes for every scene that asks it to.
    /// </summary>
    public class CookingApp : AppNode
    {
        private CookingAppNode currentScene;

        public CookingApp()
        {
            IoC.Register(this);
            CurrentScene = new IntroScene();
        }

        public CookingAppNode CurrentScene
        {
            get { return currentScene; }
            set
            {
                // the old scene goes first: its dispose actions unload the libraries and sounds the new one may load again
                if (currentScene != null)
                {
                    Remove(currentScene, true);
                    currentScene.View.RemoveFromParent();
                }

                currentScene = value;
                Add(currentScene);
                graphicsEngine.Stage.AddChild(currentScene.View);
                currentScene.Prepare();
                currentScene.Begin();
            }
        }
    }
}
