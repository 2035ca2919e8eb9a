// Stand-in for Millipede.Core's AppNode: a node with a view, child nodes, disposables, dispose actions,
// touch areas and buttons, and its own tweens, coroutines and Dispatch, all stepped by Update().
using System;
using System.Collections.Generic;
using System.Drawing;
using TK421;

namespace Millipede.Core
{
    // AddButton with a plain Action sits one class below the others, so that `delegate { }` binds to
    // the Action<Button> form and a parameterless method group to this one.
    public abstract class NodeBase
    {
        public Button AddButton(DisplayObject displayObject, Action action)
        {
            return addButton(new TouchArea(displayObject, null, 0), button => action());
        }

        internal abstract Button addButton(TouchArea area, Action<Button> action);
    }

    public class AppNode : NodeBase, IDisposable
    {
        protected GraphicsEngine graphicsEngine;
        protected AudioEngine audioEngine;
        protected ResourceLoader resourceLoader;
        protected CoroutineManager coroutineManager;
        protected List<Action> disposeActions = new List<Action>();

        readonly Engine engine;
        readonly List<AppNode> nodes = new List<AppNode>();
        readonly List<IDisposable> disposables = new List<IDisposable>();
        readonly List<Coroutine> coroutines = new List<Coroutine>();
        readonly List<TouchArea> touchAreas = new List<TouchArea>();
        bool disposed;

        public AppNode()
        {
            engine = IoC.Resolve<Engine>();
            graphicsEngine = engine.Graphics;
            audioEngine = engine.Audio;
            resourceLoader = engine.Resources;
            coroutineManager = engine.Coroutines;
            View = new DisplayObject();
            TweenManager = new TweenManager();
            Dispatch = new Dispatch();
        }

        public DisplayObject View { get; private set; }
        public TweenManager TweenManager { get; private set; }
        public Dispatch Dispatch { get; private set; }

        public void Add(AppNode node)
        {
            nodes.Add(node);
        }

        public void Remove(AppNode node, bool dispose)
        {
            nodes.Remove(node);
            if (dispose)
                node.Dispose();
        }

        public void AddDisposable(IDisposable disposable)
        {
            disposables.Add(disposable);
        }

        public void RemoveDisposable(IDisposable disposable)
        {
            disposables.Remove(disposable);
            disposable.Dispose();
        }

        public TouchArea AddTouchArea(DisplayObject displayObject)
        {
            return addTouchArea(new TouchArea(displayObject, null, 0));
        }

        public TouchArea AddTouchArea(DisplayObject displayObject, RectangleF rect)
        {
            return addTouchArea(new TouchArea(displayObject, rect, 0));
        }

        public TouchArea AddTouchArea(DisplayObject displayObject, float buffer)
        {
            return addTouchArea(new TouchArea(displayObject, null, buffer));
        }

        public Button AddButton(DisplayObject displayObject, Action<Button> action)
        {
            return addButton(new TouchArea(displayObject, null, 0), action);
        }

        public Button AddButton(DisplayObject displayObject, float buffer, Action action)
        {
            return addButton(new TouchArea(displayObject, null, buffer), button => action());
        }

        public Button AddButton(DisplayObject displayObject, RectangleF rect, Action<Button> action)
        {
            return addButton(new TouchArea(displayObject, rect, 0), action);
        }

        internal override Button addButton(TouchArea area, Action<Button> action)
        {
            var button = new Button(addTouchArea(area), action);
            disposables.Add(button);
            return button;
        }

        TouchArea addTouchArea(TouchArea area)
        {
            touchAreas.Add(area);
            engine.Register(area);
            return area;
        }

        public Coroutine AddCoroutine(IEnumerator<IYield> routine)
        {
            var coroutine = new Coroutine(routine);
            coroutines.Add(coroutine);
            return coroutine;
        }

        public void RemoveCoroutine(Coroutine coroutine, bool force = false)
        {
            coroutineManager.RemoveCoroutine(coroutine, force);
        }

        public Tween Tween(object target, object properties, Easing easing, RepeatMode repeatMode = RepeatMode.None, int delay = 0,
            Action onStart = null, Action onUpdate = null, Action onComplete = null, bool flag = true)
        {
            return TweenManager.Add(new Tween(target, properties, easing, delay, onStart, onUpdate, onComplete));
        }

        public Tween Tween(object target, object properties, Easing easing, Action completed, int delay = 0)
        {
            return Tween(target, properties, easing, RepeatMode.None, delay, null, null, completed);
        }

        public Tween Tween(object target, object properties, int frames, Func<int, Easing> _ease = null, Action _onComplete = null)
        {
            return Tween(target, properties, _ease != null ? _ease(frames) : EasingFuncs.Linear(frames), RepeatMode.None, 0, null, null, _onComplete);
        }

        public virtual void Update()
        {
            TweenManager.Update();
            foreach (var coroutine in coroutines.ToArray())
            {
                if (disposed)
                    return;
                coroutine.Step();
            }
            coroutines.RemoveAll(coroutine => coroutine.Finished);
            if (disposed)
                return;
            Dispatch.Update();
            foreach (var node in nodes.ToArray())
            {
                if (disposed)
                    return;
                if (nodes.Contains(node))
                    node.Update();
            }
        }

        public virtual void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            foreach (var node in nodes.ToArray())
                node.Dispose();
            nodes.Clear();
            foreach (var disposable in disposables.ToArray())
                disposable.Dispose();
            disposables.Clear();
            foreach (var action in disposeActions.ToArray())
                action();
            disposeActions.Clear();
            TweenManager.CancelAll();
            foreach (var coroutine in coroutines)
                coroutine.Stop();
            coroutines.Clear();
            Dispatch.Clear();
            foreach (var area in touchAreas)
                engine.Unregister(area);
            touchAreas.Clear();
        }
    }

    public class ParticleEmitterConfig
    {
        public float Lifespan, LifespanVariance, EmitterY, EmitterXVariance, EmitterYVariance, Speed, SpeedVariance;
        public float StartScale, StartScaleVariance, EndScale, EndScaleVariance, EmitAngle, EmitAngleVariance;
        public float StartAlpha, StartAlphaVariance, EndAlpha;
    }

    // Keeps its settings and whether it emits; no particle is drawn.
    public class ParticleEmitter : AppNode
    {
        public ParticleEmitter(TextureImage[] textures, ParticleEmitterConfig config, float scale, int maximumParticles)
        {
            Config = config;
        }

        public ParticleEmitterConfig Config { get; private set; }
        public float EmissionRate { get; set; }
        public bool Emitting { get; private set; }

        public void Start(float duration)
        {
            Emitting = true;
        }

        public void Stop(bool clear)
        {
            Emitting = false;
        }
    }
}
