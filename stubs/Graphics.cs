// Stand-in for TK421's graphics engine: the screen, the stage, shaders, effect and buffer managers and
// the render target. Shaders and buffers keep what they are given; nothing calls GL and nothing is drawn.
using System.Collections.Generic;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics.ES20;

namespace TK421
{
    public class Screen
    {
        public Screen(int width, int height)
        {
            Width = width;
            Height = height;
            LogicalSize = new SizeF(width, height);
            DefaultAssetSuffix = string.Empty;
            ContentScale = 1;
        }

        public SizeF LogicalSize { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public string DefaultAssetSuffix { get; private set; }
        public float ContentScale { get; private set; }
    }

    public class GraphicsEngine
    {
        public GraphicsEngine(int width, int height)
        {
            Screen = new Screen(width, height);
            LibraryManager = new LibraryManager();
            EffectManager = ShaderManager.Instance;
            // Global space is centred on the screen.
            Stage = new DisplayObject { Name = "stage", X = -width / 2f, Y = -height / 2f };
        }

        public Screen Screen { get; private set; }
        public LibraryManager LibraryManager { get; private set; }
        public ShaderManager EffectManager { get; private set; }
        public DisplayObject Stage { get; private set; }
    }

    public class Shader
    {
        readonly Dictionary<string, object> uniforms = new Dictionary<string, object>();

        public void SetUniform(string name, Texture value) { uniforms[name] = value; }
        public void SetUniform(string name, Vector4 value) { uniforms[name] = value; }
        public void SetUniform(string name, Matrix4 value) { uniforms[name] = value; }
    }

    public class ShaderManager
    {
        public static readonly ShaderManager Instance = new ShaderManager();

        public Shader LoadEffect(string vertexShader, string fragmentShader, bool unique)
        {
            return new Shader();
        }
    }

    public class ArrayBuffer<T>
    {
        T[] data;

        public void SetLayout(VertexAttribute attribute, int size, int offset, int stride) { }

        public void SetBufferData(T[] data, int count, BufferUsage usage) { this.data = data; }

        public void UpdateBufferData(T[] data, int count, BufferUsage usage) { this.data = data; }
    }

    public class StreamingArrayBuffer<T> : ArrayBuffer<T>
    {
    }

    public class BufferManager
    {
        public static readonly BufferManager Instance = new BufferManager();

        public StreamingArrayBuffer<T> CreateStreamingBuffer<T>(BufferTarget target, int size) { return new StreamingArrayBuffer<T>(); }

        public ArrayBuffer<T> CreateArrayBuffer<T>(BufferTarget target) { return new ArrayBuffer<T>(); }
    }

    public class RenderView
    {
        public Matrix4 ProjectionMatrix { get; set; }
    }

    public class BufferedRenderTarget
    {
        public RenderView View { get; private set; } = new RenderView();

        public void FlushBuffers() { }

        public void Render(ArrayBuffer<float> vertices, ArrayBuffer<ushort> indices, Shader shader) { }
    }

    public static class ResourcePool
    {
        public static void ReleaseResource(object resource) { }
    }
}
