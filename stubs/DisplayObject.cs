// Stand-in for TK421's display tree: DisplayObject, ImageDisplayObject, AnimatedDisplayObject and
// RenderTextureDisplayObject. Transforms, bounds, lookups and clip playback are real; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK;

namespace TK421
{
    public enum BlendMode { Normal }

    public enum VertexAttribute { Position, TexCoord }

    public class Texture
    {
        public Texture(int width, int height)
        {
            Width = Math.Max(1, width);
            Height = Math.Max(1, height);
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    public class TextureImage
    {
        public TextureImage(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class DisplayObject
    {
        readonly List<DisplayObject> children = new List<DisplayObject>();
        float scaleX = 1, scaleY = 1;
        protected float localAlpha = 1;
        protected bool gpuDataIsOutOfDate = true;

        public string Name { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Rotation { get; set; }
        public bool Visible { get; set; } = true;
        public DisplayObject Parent { get; private set; }
        public DisplayObject MaskObject { get; set; }
        public IList<DisplayObject> Children { get { return children.AsReadOnly(); } }

        public PointF Position
        {
            get { return new PointF(X, Y); }
            set { X = value.X; Y = value.Y; }
        }

        public float ScaleX { get { return scaleX; } set { scaleX = value; gpuDataIsOutOfDate = true; } }
        public float ScaleY { get { return scaleY; } set { scaleY = value; gpuDataIsOutOfDate = true; } }

        public float Scale
        {
            get { return scaleX; }
            set { ScaleX = value; ScaleY = value; }
        }

        public float Alpha { get { return localAlpha; } set { localAlpha = value; } }

        public float WorldAlpha { get { return Parent == null ? localAlpha : localAlpha * Parent.WorldAlpha; } }

        public DisplayObject this[string name] { get { return FindByInstanceName(name); } }

        public DisplayObject FindByInstanceName(string name)
        {
            foreach (var child in children)
            {
                if (child.Name == name)
                    return child;
                var found = child.FindByInstanceName(name);
                if (found != null)
                    return found;
            }
            return null;
        }

        public void AddChild(DisplayObject child)
        {
            InsertChildAt(child, children.Count);
        }

        public void Add(DisplayObject child)
        {
            AddChild(child);
        }

        public void InsertChildAt(DisplayObject child, int index)
        {
            if (child.Parent == this && children.IndexOf(child) < index)
                index--;
            child.RemoveFromParent();
            children.Insert(Math.Min(index, children.Count), child);
            child.Parent = this;
        }

        public void RemoveFromParent()
        {
            if (Parent != null)
            {
                Parent.children.Remove(this);
                Parent = null;
            }
        }

        public void RemoveAllChildren()
        {
            foreach (var child in children.ToArray())
                child.RemoveFromParent();
        }

        Matrix4 LocalTransform
        {
            get
            {
                return Matrix4.CreateScale(scaleX, scaleY, 1) * Matrix4.CreateRotationZ(Rotation) * Matrix4.CreateTranslation(X, Y, 0);
            }
        }

        public Matrix4 WorldTransform
        {
            get { return Parent == null ? LocalTransform : LocalTransform * Parent.WorldTransform; }
        }

        public PointF LocalToGlobal(float x, float y)
        {
            return Transform(new PointF(x, y), WorldTransform);
        }

        public PointF LocalToGlobal(PointF point)
        {
            return LocalToGlobal(point.X, point.Y);
        }

        public PointF GlobalToLocal(PointF point)
        {
            return Transform(point, Inverse(WorldTransform));
        }

        public RectangleF GetBounds(DisplayObject space = null)
        {
            var globalToLocal = Inverse((space ?? this).WorldTransform);
            var bounds = GetBoundsImpl(globalToLocal);
            if (bounds.HasValue)
                return bounds.Value;
            return new RectangleF(Transform(PointF.Empty, WorldTransform * globalToLocal), SizeF.Empty);
        }

        protected virtual RectangleF? GetBoundsImpl(Matrix4 globalToLocal)
        {
            RectangleF? bounds = null;
            foreach (var child in children)
            {
                var childBounds = child.GetBoundsImpl(globalToLocal);
                if (childBounds.HasValue)
                    bounds = bounds.HasValue ? RectangleF.Union(bounds.Value, childBounds.Value) : childBounds;
            }
            return bounds;
        }

        public virtual void Render(BufferedRenderTarget target, bool parentGPUDataWasUpdated = false)
        {
        }

        internal static PointF Transform(PointF point, Matrix4 matrix)
        {
            var result = Vector4.Transform(new Vector4(point.X, point.Y, 0, 1), matrix);
            return new PointF(result.X, result.Y);
        }

        // The 2D inverse; a collapsed transform (scale 0) maps everything onto its origin.
        internal static Matrix4 Inverse(Matrix4 m)
        {
            var determinant = m.M11 * m.M22 - m.M12 * m.M21;
            if (Math.Abs(determinant) < 1e-12f)
                return new Matrix4(0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
            var a = m.M22 / determinant;
            var b = -m.M12 / determinant;
            var c = -m.M21 / determinant;
            var d = m.M11 / determinant;
            return new Matrix4(
                a, b, 0, 0,
                c, d, 0, 0,
                0, 0, 1, 0,
                -(m.M41 * a + m.M42 * c), -(m.M41 * b + m.M42 * d), 0, 1);
        }
    }

    public class ImageDisplayObject : DisplayObject
    {
        public ImageDisplayObject(Texture texture, Vector2 position, Vector2 size)
        {
            Texture = texture;
            Vertices = new[]
            {
                new Vector4(position.X, position.Y, 0, 1),
                new Vector4(position.X + size.X, position.Y, 0, 1),
                new Vector4(position.X, position.Y + size.Y, 0, 1),
                new Vector4(position.X + size.X, position.Y + size.Y, 0, 1)
            };
            UVs = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
        }

        public Texture Texture { get; private set; }
        public Shader Shader { get; set; }
        public Vector4[] Vertices { get; private set; }
        public Vector2[] UVs { get; private set; }

        public void ShrinkUVs(int texels)
        {
            var u = (float)texels / Texture.Width;
            var v = (float)texels / Texture.Height;
            UVs = new[] { new Vector2(u, v), new Vector2(1 - u, v), new Vector2(u, 1 - v), new Vector2(1 - u, 1 - v) };
        }

        protected override RectangleF? GetBoundsImpl(Matrix4 globalToLocal)
        {
            var bounds = base.GetBoundsImpl(globalToLocal);
            var toSpace = WorldTransform * globalToLocal;
            float left = float.MaxValue, top = float.MaxValue, right = float.MinValue, bottom = float.MinValue;
            foreach (var vertex in Vertices)
            {
                var p = Vector4.Transform(vertex, toSpace);
                left = Math.Min(left, p.X);
                top = Math.Min(top, p.Y);
                right = Math.Max(right, p.X);
                bottom = Math.Max(bottom, p.Y);
            }
            var quad = RectangleF.FromLTRB(left, top, right, bottom);
            return bounds.HasValue ? RectangleF.Union(bounds.Value, quad) : quad;
        }
    }

    public class RenderTextureDisplayObject : DisplayObject, IDisposable
    {
        readonly Rectangle rect;

        public RenderTextureDisplayObject(Rectangle rect, float contentScale)
        {
            this.rect = rect;
        }

        public void Clear()
        {
        }

        public void RenderObjectToTexture(DisplayObject displayObject)
        {
        }

        public void RenderObjectToTexture(DisplayObject displayObject, bool clear)
        {
        }

        public Texture CloneTexture()
        {
            return new Texture(rect.Width, rect.Height);
        }

        public void Dispose()
        {
        }
    }
}
