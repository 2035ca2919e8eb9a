// Stand-in for Millipede.Core's helpers: IoC, Logger, ScreenFit, MathExt and MilliMath
// (the PointF/RectangleF arithmetic the game calls, as static methods and extensions).
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Millipede.Core
{
    public static class IoC
    {
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static void Register<T>(T instance)
        {
            instances[typeof(T)] = instance;
        }

        public static T Resolve<T>()
        {
            object instance;
            return instances.TryGetValue(typeof(T), out instance) ? (T)instance : default(T);
        }
    }

    public static class Logger
    {
        public static void Verbose(string tag, string message)
        {
            Console.WriteLine("[{0}] {1}", tag, message);
        }

        public static void Warn(string tag, string message)
        {
            Console.WriteLine("[{0}] {1}", tag, message);
        }
    }

    public class ScreenFit
    {
        public ScreenFit(SizeF logicalSize)
        {
            LogicalSize = logicalSize;
        }

        public SizeF LogicalSize { get; private set; }
    }

    public static class MathExt
    {
        public static float Clamp(float value, float min, float max)
        {
            return MilliMath.Clamp(value, min, max);
        }
    }

    public static class MilliMath
    {
        static readonly Random random = new Random();

        public static PointF Add(this PointF a, PointF b)
        {
            return new PointF(a.X + b.X, a.Y + b.Y);
        }

        public static PointF Add(this PointF a, float x, float y)
        {
            return new PointF(a.X + x, a.Y + y);
        }

        public static PointF Subtract(this PointF a, PointF b)
        {
            return new PointF(a.X - b.X, a.Y - b.Y);
        }

        public static PointF Multiply(this PointF a, float scalar)
        {
            return new PointF(a.X * scalar, a.Y * scalar);
        }

        public static float Length(this PointF a)
        {
            return (float)Math.Sqrt(a.X * a.X + a.Y * a.Y);
        }

        public static PointF Normalised(this PointF a)
        {
            var length = Length(a);
            return length > 0 ? Multiply(a, 1 / length) : PointF.Empty;
        }

        public static float Dot(PointF a, PointF b)
        {
            return a.X * b.X + a.Y * b.Y;
        }

        public static float Lerp(float from, float to, float amount)
        {
            return from + (to - from) * amount;
        }

        public static PointF Lerp(PointF from, PointF to, float amount)
        {
            return new PointF(Lerp(from.X, to.X, amount), Lerp(from.Y, to.Y, amount));
        }

        public static float LerpRadians(float from, float to, float amount)
        {
            var difference = (to - from) % (2 * Math.PI);
            if (difference > Math.PI)
                difference -= 2 * Math.PI;
            else if (difference < -Math.PI)
                difference += 2 * Math.PI;
            return from + (float)difference * amount;
        }

        public static float Clamp(float value, float min, float max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        public static int RandomInt(int max)
        {
            return random.Next(max);
        }

        public static int RandomInt(int min, int max)
        {
            return random.Next(min, max);
        }

        public static float RandomFloat(float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }

        public static RectangleF ExpandFromCenter(this RectangleF rect, float amount)
        {
            return RectangleF.FromLTRB(rect.Left - amount, rect.Top - amount, rect.Right + amount, rect.Bottom + amount);
        }

        public static PointF Center(this RectangleF rect)
        {
            return new PointF(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
        }

        public static float Area(RectangleF rect)
        {
            return rect.Width * rect.Height;
        }
    }
}
