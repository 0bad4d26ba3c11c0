// Stand-in for ALINE's Draw and CommandBuilder (Drawing): nothing is drawn; the shapes asked for this frame are recorded in world space with the current matrix, colour and line width.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Drawing
{
    public static partial class Draw
    {
        /// <summary>Shapes drawn in the game view; they last for the frame they were drawn in.</summary>
        public static CommandBuilder ingame { get; } = new CommandBuilder();

        static Draw()
        {
            EngineLoop.BeforeUpdate += ingame.Clear;
            EngineLoop.SceneReset += ingame.Clear;
        }
    }

    public sealed partial class CommandBuilder
    {
        private readonly List<string> _shapes = new List<string>();
        private readonly Stack<Color> _colors = new Stack<Color>();
        private readonly Stack<float> _lineWidths = new Stack<float>();
        private readonly Stack<Matrix4x4> _matrices = new Stack<Matrix4x4>();

        internal CommandBuilder()
        {
        }

        private Color CurrentColor => _colors.Count > 0 ? _colors.Peek() : Color.white;
        private float CurrentLineWidth => _lineWidths.Count > 0 ? _lineWidths.Peek() : 1f;
        private Matrix4x4 CurrentMatrix => _matrices.Count > 0 ? _matrices.Peek() : Matrix4x4.identity;

        public Scope WithColor(Color color)
        {
            _colors.Push(color);
            return new Scope(() => _colors.Pop());
        }

        public Scope WithLineWidth(float pixels)
        {
            _lineWidths.Push(pixels);
            return new Scope(() => _lineWidths.Pop());
        }

        /// <summary>Later shapes are given in this matrix's space (it is combined with the enclosing one).</summary>
        public Scope WithMatrix(Matrix4x4 matrix)
        {
            _matrices.Push(CurrentMatrix * matrix);
            return new Scope(() => _matrices.Pop());
        }

        public void Circle(Vector3 center, Vector3 normal, float radius)
        {
            Matrix4x4 m = CurrentMatrix;
            Record($"Circle center={m.MultiplyPoint3x4(center)} normal={m.MultiplyVector(normal).normalized} radius={Format(radius * Scale(m))}");
        }

        public void WireSphere(Vector3 position, float radius)
        {
            Matrix4x4 m = CurrentMatrix;
            Record($"WireSphere center={m.MultiplyPoint3x4(position)} radius={Format(radius * Scale(m))}");
        }

        private void Record(string shape) => _shapes.Add($"{shape} color={CurrentColor} width={Format(CurrentLineWidth)}");

        internal void Clear()
        {
            _shapes.Clear();
            _colors.Clear();
            _lineWidths.Clear();
            _matrices.Clear();
        }

        /// <summary>The largest axis scale of the matrix (radii scale by it).</summary>
        private static float Scale(Matrix4x4 m) => Mathf.Max(m.MultiplyVector(Vector3.right).magnitude,
            Mathf.Max(m.MultiplyVector(Vector3.up).magnitude, m.MultiplyVector(Vector3.forward).magnitude));

        private static string Format(float value) => value.ToString("0.###", CultureInfo.InvariantCulture);

        /// <summary>The shapes drawn this frame, one a line.</summary>
        public override string ToString() =>
            _shapes.Count == 0 ? "Draw.ingame: nothing" : "Draw.ingame:\n  " + string.Join("\n  ", _shapes);

        public readonly struct Scope : IDisposable
        {
            private readonly Action _end;

            internal Scope(Action end) => _end = end;

            public void Dispose() => _end?.Invoke();
        }
    }
}
